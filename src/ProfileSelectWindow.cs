/*
 * Shows a profile picker with one button per profile slot plus create, remove and OK buttons. show
 * creates the prefab, binds the buttons named profile_button_1 onward to one shared click handler,
 * and then updateButtons mirrors the ProfileMgr list. Create and remove open a child window stored
 * in Overlap and hide this one; handleOverlapHide acts on the result, refreshes the buttons and
 * shows this window again. Every change of the current profile passes through onProfileSelected,
 * which reapplies that profile's resolution, volumes and cursor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ProfileSelectWindow : UIWindow
{
	private GameScript GameScript = null;
	private MusicScript MusicScript = null;
	
	private SimpleButtonScript CreateButton = null;
	private SimpleButtonScript RemoveButton = null;
	private SimpleButtonScript OkButton = null;
	/// <summary>
	/// One button per profile slot, indexed from 0 and filled in show.
	/// </summary>
	private SimpleButtonScript[] ProfileButtons = new SimpleButtonScript[ProfileMgr.MAXPROFILES];
	
	public ProfileSelectWindow()
	{
	}

	/// <summary>
	/// With 2 profiles, slots 0 and 1 are shown and the rest are hidden. The current profile's
	/// button is full white and the others are grey at 0.4. Create is enabled only below
	/// MAXPROFILES, and Remove only while a current profile name is set.
	/// </summary>
	public void updateButtons()
	{
		int profileCount = GameScript.ProfileMgr.getProfileCount();
		for (int i = 0; i < ProfileMgr.MAXPROFILES; i++) {
			SimpleButtonScript button = ProfileButtons[i];
			if (i >= profileCount) {
				button.setVisible(false);
				continue;
			}
			ProfileMgr.ProfileData profile = GameScript.ProfileMgr.getProfile(i);
			button.setVisible(true);
			button.setText(profile.Name);
			if (profile.FileName == GameScript.ProfileMgr.CurrentProfileFileName) {
				button.GetComponent<Image>().color = new Color(1, 1, 1);
			} else {
				button.GetComponent<Image>().color = new Color(0.4f, 0.4f, 0.4f);
			}
		}
		CreateButton.setEnabled(profileCount < ProfileMgr.MAXPROFILES);
		RemoveButton.setEnabled(GameScript.ProfileMgr.CurrentProfileName != String.Empty);
	}

	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		GameObject prefab = (GameObject)Resources.Load("prefabs/ui/dialog_profileselect_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		MusicScript = GameObject.Find("music").GetComponent<MusicScript>();

		CreateButton = CurrentPanel.transform.Find("create_button").GetComponent<SimpleButtonScript>();
		CreateButton.setText(GameScript.Localization.getString("create_profile"));
		CreateButton.addListener(handleCreateClick);

		RemoveButton = CurrentPanel.transform.Find("remove_button").GetComponent<SimpleButtonScript>();
		RemoveButton.setText(GameScript.Localization.getString("remove_profile"));
		RemoveButton.addListener(handleRemoveClick);

		OkButton = CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>();
		OkButton.setText(GameScript.Localization.getString("ok"));
		OkButton.addListener(handleOkClick);
		
		for (int i = 0; i < ProfileMgr.MAXPROFILES; ++i) {
			// Child names are 1-based, so slot 0 binds profile_button_1.
			ProfileButtons[i] = CurrentPanel.transform.Find("profile_button_" + (i + 1).ToString()).GetComponent<SimpleButtonScript>();
			ProfileButtons[i].addListener(handleProfileClick);
		}
		
		updateButtons();
		
		applyAppear(true, false);
	}

	/// <summary>
	/// Every profile button shares this handler, so it finds the clicked slot from the
	/// EventSystem's selected object. That object's parent name must start with "profile_button",
	/// and only its last character is parsed as a 1-based slot, for example "profile_button_3"
	/// selects index 2.
	/// </summary>
	void handleProfileClick()
	{
		GameObject selectedGO = EventSystem.current.currentSelectedGameObject;
		if (selectedGO.transform.parent == null) {
			return;
		}
		if (selectedGO.transform.parent.name.IndexOf("profile_button") != 0) {
			return;
		}
		int index = 0;
		if (Int32.TryParse(selectedGO.transform.parent.name.Substring(selectedGO.transform.parent.name.Length - 1), out index)) {
			// Reads fullscreen before switching, so the scene is reloaded only when the new
			// profile's setting differs.
			bool fullscreen = GameScript.ProfileMgr.getBool("fullscreen");
			GameScript.ProfileMgr.selectProfile(index - 1);
			onProfileSelected();
			updateButtons();
			if (fullscreen != GameScript.ProfileMgr.getBool("fullscreen")) {
				String sceneName = SceneManager.GetActiveScene().name;
				SceneManager.LoadScene(sceneName);
			}
		}
	}

	void handleCreateClick()
	{
		var nameRequestWindow = new NameRequestWindow(GameScript.ProfileMgr.getFreePlayerName(), false);
		nameRequestWindow.show();
		// Overlap records which child window is open, so handleOverlapHide can tell create from
		// remove.
		Overlap = nameRequestWindow;
		nameRequestWindow.OnHide += handleOverlapHide;
		applyAppear(false, false);
	}

	void handleRemoveClick()
	{
		var alertRemoveProfile = new AlertRemoveProfile();
		alertRemoveProfile.show();
		Overlap = alertRemoveProfile;
		alertRemoveProfile.OnHide += handleOverlapHide;
		applyAppear(false, false);
	}

	void handleOkClick()
	{
		// OK closes the window only while a current profile is set.
		if (GameScript.ProfileMgr.CurrentProfileName != String.Empty) {
			hide(true);
		}
	}

	void handleOverlapHide(bool successfully)
	{
		// On cancel, no profile change is made; the buttons are refreshed and the window reappears
		// either way.
		if (successfully) {
			if (Overlap is NameRequestWindow) {
				String newProfileName = (Overlap as NameRequestWindow).NameText;
				GameScript.ProfileMgr.createProfile(newProfileName);
				GameScript.AchievementMgr.clear();
				onProfileSelected();
			} else if (Overlap is AlertRemoveProfile) {
				GameScript.ProfileMgr.removeSelectedProfile();
				onProfileSelected();
			}
		}
		updateButtons();
		Overlap = null;
		applyAppear(true, false);
	}

	/// <summary>
	/// Reapplies everything that depends on the current profile: resolution from its fullscreen
	/// flag, music and sound volumes, and cursor visibility.
	/// </summary>
	void onProfileSelected()
	{
		GameScript.onProfileSelected();
		RenderHelper.refreshResolution(GameScript.ProfileMgr.getBool("fullscreen"));
		MusicScript.updateVolume(1);
		CursorScript.checkCursorVisible(GameScript);
		GameScript.updateSoundVolume();
	}
}
