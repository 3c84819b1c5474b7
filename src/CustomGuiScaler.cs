using UnityEngine;
using UnityEngine.UI;

public class CustomGuiScaler : MonoBehaviour
{
	CanvasScaler CanvasScaler;
	Vector2 VirtualResolution;
	
	// Use this for initialization
	void Start ()
	{
		CanvasScaler = GetComponent<CanvasScaler>();
		VirtualResolution = CanvasScaler.referenceResolution;
		// Applies the scale immediately so the first frame is not drawn unscaled.
		Update();
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector2 realResolution = new Vector2(Screen.width, Screen.height);
        float realRatio = realResolution.x / realResolution.y;
        float virtualRatio = VirtualResolution.x / VirtualResolution.y;
		
        float scale = 1;
        // Fits the reference resolution inside the screen. Example: reference 1024x768 on a
        // 1920x1080 screen gives ratio 1.78 > 1.33, so scale = 768/1080 and scaleFactor is 1.406.
        if (realRatio > virtualRatio)
		{
            scale = VirtualResolution.y / realResolution.y;
		}
        else
		{
            scale = VirtualResolution.x / realResolution.x;
		}
		
		CanvasScaler.scaleFactor = 1 / scale;
	}
}
