using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AlertQuitWindow : UIWindow
{	
	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		Object alertPrefab = Resources.Load("prefabs/ui/dialog_alertquit_pref", typeof(GameObject));
		CurrentPanel = (GameObject) Object.Instantiate(alertPrefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		
		GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
		Text text = CurrentPanel.transform.Find("text").GetComponent<Text>();
		text.text = gameScript.Localization.getString("alert_quit");

		SimpleButtonScript noButton = CurrentPanel.transform.Find("no_button").GetComponent<SimpleButtonScript>();
		noButton.setText(gameScript.Localization.getString("no"));
		noButton.addListener(() => { handleCloseClick(); });
		SimpleButtonScript yesButton = CurrentPanel.transform.Find("yes_button").GetComponent<SimpleButtonScript>();
		yesButton.setText(gameScript.Localization.getString("yes"));
		yesButton.addListener(() => { handleQuitClick(); });
		
		applyAppear(true, false);
	}
	
	private void handleCloseClick()
	{
		hide(false);
	}
	
	private void handleQuitClick()
	{
		// The dialog panel is not hidden before quitting.
		Application.Quit();
	}
}
