/*
 * Asks for confirmation before removing a profile, using the same alert prefab as the quit prompt
 * with different localized text. The answer is passed only as the argument to the base hide: false
 * for No and true for Yes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AlertRemoveProfile : UIWindow
{
	/// <summary>
	/// Set on each call to show so that the localization is reachable.
	/// </summary>
	GameScript GameScript;
	
	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		Object alertPrefab = Resources.Load("prefabs/ui/dialog_alertquit_pref", typeof(GameObject));
		CurrentPanel = (GameObject) Object.Instantiate(alertPrefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		Text text = CurrentPanel.transform.Find("text").GetComponent<Text>();
		text.text = GameScript.Localization.getString("alert_remove_profile");
		
		SimpleButtonScript noButton = CurrentPanel.transform.Find("no_button").GetComponent<SimpleButtonScript>();
		noButton.setText(GameScript.Localization.getString("no"));
		noButton.addListener(() => { handleNoClick(); });
		SimpleButtonScript yesButton = CurrentPanel.transform.Find("yes_button").GetComponent<SimpleButtonScript>();
		yesButton.setText(GameScript.Localization.getString("yes"));
		yesButton.addListener(() => { handleYesClick(); });
		
		applyAppear(true, false);
	}
		
	private void handleNoClick()
	{
		hide(false);
	}
	
	private void handleYesClick()
	{
		hide(true);
	}
}
