/*
 * Lets the player pick a difficulty. show builds the dialog under the Canvas with a localized
 * prompt, Easy and Hard buttons and an unlabelled Close button. Easy and Hard set
 * GameScript.HardMode, save the profile, hide the window with true, and then start a new game
 * through MainMenuUI when the camera carries one. Close only hides the window with false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DifficultyWindow : UIWindow
{
	MainMenuUI MainMenu;
	GameScript GameScript;
	
	public void show()
	{
		// Can be null when the camera lacks MainMenuUI, which the handlers check.
		MainMenu = GameObject.Find("camera").GetComponent<MainMenuUI>();
		GameObject canvas = GameObject.Find("Canvas");
		Object prefab = Resources.Load("prefabs/ui/dialog_difficulty_pref", typeof(GameObject));
		CurrentPanel = (GameObject) Object.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		Text text = CurrentPanel.transform.Find("text").GetComponent<Text>();
		text.text = GameScript.Localization.getString("difficulty.select");
		
		SimpleButtonScript easyButton = CurrentPanel.transform.Find("easy_button").GetComponent<SimpleButtonScript>();
		easyButton.setText(GameScript.Localization.getString("difficulty.easy"));
		easyButton.addListener(() => { handleEasyClick(); });
		
		SimpleButtonScript hardButton = CurrentPanel.transform.Find("hard_button").GetComponent<SimpleButtonScript>();
		hardButton.setText(GameScript.Localization.getString("difficulty.hard"));
		hardButton.addListener(() => { handleHardClick(); });
		
		SimpleButtonScript closeButton = CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>();
		closeButton.addListener(() => { handleCloseClick(); });

		applyAppear(true, false);
	}
		
	private void handleEasyClick()
	{
		GameScript.HardMode = false;
		// Saving before newGame stores the chosen mode before the game starts.
		GameScript.ProfileMgr.save();
		hide(true);
		if (MainMenu != null)
		{
			MainMenu.newGame();
		}
	}
	
	private void handleHardClick()
	{
		GameScript.HardMode = true;
		GameScript.ProfileMgr.save();
		hide(true);
		if (MainMenu != null)
		{
			MainMenu.newGame();
		}
	}
	
	private void handleCloseClick()
	{
		hide(false);
	}
}
