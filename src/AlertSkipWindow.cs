/*
 * Asks for confirmation to skip, built from the quit alert prefab with localized text. No calls
 * hide with false and Yes calls it with true; this class performs no skip itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AlertSkipWindow : UIWindow
{	
	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		Object alertPrefab = Resources.Load("prefabs/ui/dialog_alertquit_pref", typeof(GameObject));
		CurrentPanel = (GameObject) Object.Instantiate(alertPrefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		
		GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
		Text text = CurrentPanel.transform.Find("text").GetComponent<Text>();
		text.text = gameScript.Localization.getString("alert_skip");
		
		SimpleButtonScript noButton = CurrentPanel.transform.Find("no_button").GetComponent<SimpleButtonScript>();
		noButton.setText(gameScript.Localization.getString("no"));
		noButton.addListener(() => { handleCloseClick(); });
		SimpleButtonScript yesButton = CurrentPanel.transform.Find("yes_button").GetComponent<SimpleButtonScript>();
		yesButton.setText(gameScript.Localization.getString("yes"));
		yesButton.addListener(() => { handleSkipClick(); });
		
		applyAppear(true, false);
	}
	
	private void handleCloseClick()
	{
		hide(false);
	}
	
	private void handleSkipClick()
	{
		// True marks the confirming answer, unlike handleCloseClick.
		hide(true);
	}
}
