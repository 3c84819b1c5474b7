/*
 * Shows a localized easy/hard difficulty dialog and, when it is closed, stores the choice in the
 * profile and starts a new game from the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RichDifficultyWindow : UIWindow
{
	private MainMenuUI MainMenu;
	private GameScript GameScript;
	
	public void show()
	{
		// Scene objects are found by name: "camera" holding MainMenuUI, "Canvas" as the parent and
		// "game" holding GameScript.
		MainMenu = GameObject.Find("camera").GetComponent<MainMenuUI>();
		
		GameObject canvas = GameObject.Find("Canvas");
		
		GameObject prefab = (GameObject)Resources.Load("prefabs/ui/dialog_richdifficulty_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		
		CurrentPanel.transform.Find("text").GetComponent<Text>().text = GameScript.Localization.getString("difficulty.select");
		
		CurrentPanel.transform.Find("easy_toggle").Find("Label").GetComponent<Text>().text = GameScript.Localization.getString("difficulty.easy");
		CurrentPanel.transform.Find("easy_desc").GetComponent<Text>().text = GameScript.Localization.getString("difficulty.easy.desc");
		
		CurrentPanel.transform.Find("hard_toggle").Find("Label").GetComponent<Text>().text = GameScript.Localization.getString("difficulty.hard");
		CurrentPanel.transform.Find("hard_desc").GetComponent<Text>().text = GameScript.Localization.getString("difficulty.hard.desc");
		
		SimpleButtonScript closeButton = CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>();
		closeButton.addListener(handleCloseClick);
		
		if(GameScript.HardMode)
		{
			// Preselects hard when the profile is already in hard mode; otherwise the prefab's
			// toggles stay as built.
			CurrentPanel.transform.Find("hard_toggle").GetComponent<Toggle>().isOn = true;
		}
		
		applyAppear(true, false);
	}
	
	private void handleCloseClick()
	{
		// Closing is the confirmation: the hard toggle becomes HardMode and is saved before the
		// window hides and the new game starts.
		GameScript.HardMode = CurrentPanel.transform.Find("hard_toggle").GetComponent<Toggle>().isOn;
		GameScript.ProfileMgr.save();
		if(GameScript.HardMode)
		{
			Debug.Log("Starting hard mode game");
		}
		else
		{
			Debug.Log("Starting easy mode game");
		}
		
		hide(true);
		// Without a MainMenuUI on the camera, the choice is saved but no game starts.
		if(MainMenu != null)
		{
			MainMenu.newGame();
		}
	}
}
