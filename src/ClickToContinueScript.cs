/*
 * A click-to-continue hint. show toggles the image and text and rereads the localized label each
 * time it is made visible; Start hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickToContinueScript : MonoBehaviour
{
	GameScript GameScript;
	Image Image;
	Text Text;
	
	// Use this for initialization
	void Start ()
	{
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		Image = GetComponent<Image>();
		Text = transform.Find("text").GetComponent<Text>();
		show(false);
	}
	
	public void show(bool visible)
	{
		Image.enabled = visible;
		Text.enabled = visible;
		if (visible)
		{
			Text.text = GameScript.Localization.getString("click_to_continue");
		}
	}
}
