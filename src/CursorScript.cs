/*
 * Draws a software cursor on a top canvas that persists across scene loads and follows the mouse
 * each frame. checkCursorVisible uses the profile's "customcursor" flag to choose it or the system
 * cursor, and falls back to the system cursor when no "CanvasTop" object exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorScript : MonoBehaviour
{
	private Image Cursor;
	
	void Start()
	{
		Cursor = transform.Find("cursor").GetComponent<Image>();
		GetComponent<Canvas>().sortingOrder = 1;
		DontDestroyOnLoad(gameObject);
		Cursor.enabled = false;
		UnityEngine.Cursor.visible = false;
	}
	
	void Update()
	{
		Cursor.transform.position = Input.mousePosition;
	}
	
	internal void showCursor(bool visible)
	{
		Cursor.enabled = visible;
	}
	
	public static void checkCursorVisible(GameScript gameScript)
	{
		GameObject o = GameObject.Find("CanvasTop");
		if (o != null)
		{
			bool show = gameScript.ProfileMgr.getBool("customcursor");
			o.GetComponent<CursorScript>().showCursor(show);
			UnityEngine.Cursor.visible = !show;
		}
		else
		{
			UnityEngine.Cursor.visible = true;
		}
	}
}
