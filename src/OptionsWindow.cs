/*
 * Builds an options dialog from a prefab under the Canvas in one of two layouts and binds its
 * sliders, toggles and buttons to profile settings. show creates the panel once, loads the current
 * values into the controls and registers every listener. Slider changes write a 0–100 integer into
 * the profile at once, while the end of a drag saves the profile to storage. During an SFX drag a
 * looping clip plays on the panel's AudioSource so the new volume can be heard. When a joystick is
 * enabled, handleJoystick moves the sliders and the highlight, and handleHide unsubscribes it when
 * the window hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class OptionsWindow : UIWindow
{
	/// <summary>
	/// CommonOptions loads the full prefab with the fullscreen and cursor toggles; SoundOptions
	/// loads the sound-only prefab and also looks up the slider highlight images.
	/// </summary>
	public enum DialogMode {
		CommonOptions,
		SoundOptions,
	}

	/// <summary>
	/// Which slider the joystick drives. None is used when no joystick is enabled, so
	/// updateSelection then turns both highlights off.
	/// </summary>
	enum SelectedOption
	{
		None,
		SfxSlider,
		MusicSlider
	};
	
	/// <summary>
	/// True from the start to the end of an SFX drag, so repeated begin-drag calls don't restart
	/// the looping preview clip.
	/// </summary>
	private bool SfxDragMode = false;
	private MahjongUI MahjongUI = null;
	private GameScript GameScript = null;
	private MusicScript MusicScript = null;
	
	private AudioSource AudioSource = null;
	private AudioClip MagicLoopClip = null;
	private Slider SfxSlider = null;
	private Image SfxSliderSelection = null;
	private Slider MusicSlider = null;
	private Image MusicSliderSelection = null;
	private Toggle FullscreenToggle = null;
	private Toggle CursorToggle = null;
	private bool EnableMainMenuButton;
	private bool EnableReplayButton;
	private SimpleButtonScript MainMenuButton;
	private SimpleButtonScript ReplayButton;
	private SelectedOption mSelectedOption = SelectedOption.SfxSlider;
	private DialogMode mMode;

	/// <summary>
	/// Only stores the choices; every scene lookup and all wiring happen in show.
	/// </summary>
	public OptionsWindow(bool enableMainMenuButton, bool enableReplayButton, DialogMode mode)
	{
		mMode = mode;
		EnableMainMenuButton = enableMainMenuButton;
		EnableReplayButton = enableReplayButton;
	}

	public void show()
	{
		// Returns early while a panel already exists, so a second call can't create another panel
		// or register the listeners twice.
		if (CurrentPanel != null) {
			return;
		}
		
		GameObject cameraObj = GameObject.Find("camera");
		MahjongUI = cameraObj.GetComponent<MahjongUI>();
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
		MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
		MagicLoopClip = Resources.Load("sfx/magicloop1") as AudioClip;
		GameObject canvas = GameObject.Find("Canvas");
		string path = mMode==DialogMode.CommonOptions ? "prefabs/ui/dialog_options_pref" : "prefabs/ui/dialog_soundoptions_pref";
		GameObject prefab = (GameObject)Resources.Load(path, typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
		AudioSource = CurrentPanel.GetComponent<AudioSource>();
		SfxSlider = CurrentPanel.transform.Find("sfx_slider").GetComponent<Slider>();
		// The value is set before the listener is added, so loading the stored volume fires no
		// change handler.
		SfxSlider.value = SoundManager.Volume;
		SfxSlider.onValueChanged.AddListener (handleSfxSliderChanged);
		var scriptSfx = SfxSlider.GetComponent<SliderListenerScript>();
		scriptSfx.EndDrag += handleSfxSliderEndDrag;
		scriptSfx.BeginDrag += handleSfxSliderBeginDrag;
		MusicSlider = CurrentPanel.transform.Find("music_slider").GetComponent<Slider>();
		MusicSlider.onValueChanged.AddListener(handleMusicSliderChanged);
		// Here the listener is already attached, so if the stored value differs from the prefab's
		// slider value, handleMusicSliderChanged runs once and writes back the same value. For
		// example, a stored 75 becomes 0.75 and is written back as 75.
		MusicSlider.value = GameScript.ProfileMgr.getInt("music") / 100.0f;
		var scriptMusic = MusicSlider.GetComponent<SliderListenerScript>();
		scriptMusic.EndDrag += handleMusicSliderEndDrag;
		scriptMusic.BeginDrag += handleMusicSliderBeginDrag;
		// In CommonOptions the highlight images stay null, and updateSelection then has nothing to
		// toggle.
		if (mMode == DialogMode.SoundOptions) {
			Transform selectionSfx = SfxSlider.transform.Find("Selection");
			if (selectionSfx != null) {
				SfxSliderSelection = selectionSfx.GetComponent<Image>();
			}
			Transform selectionMusic = MusicSlider.transform.Find("Selection");
			if (selectionMusic != null) {
				MusicSliderSelection = selectionMusic.GetComponent<Image>();
			}
		}
		
		Localization localization = GameScript.Localization;
		CurrentPanel.transform.Find("caption").GetComponent<Text>().text = localization.getString("options");
		CurrentPanel.transform.Find("sfx_label").GetComponent<Text>().text = localization.getString("sfx_volume");
		CurrentPanel.transform.Find("music_label").GetComponent<Text>().text = localization.getString("music_volume");
		GameObject mainMenuButtonObj = CurrentPanel.transform.Find("mainmenu_button").gameObject;
		if (EnableMainMenuButton) {
			MainMenuButton = mainMenuButtonObj.GetComponent<SimpleButtonScript>();
			MainMenuButton.addListener(handleMainMenuClick);
			MainMenuButton.setText(localization.getString("main_menu"));
		} else {
			GameObject.Destroy(mainMenuButtonObj);
		}
		GameObject replayButtonObj = CurrentPanel.transform.Find("replay_button").gameObject;
		if (EnableReplayButton) {
			ReplayButton = replayButtonObj.GetComponent<SimpleButtonScript>();
			ReplayButton.addListener(handleReplayClick);
			ReplayButton.setText(localization.getString("replay"));
		} else {
			// Centres the lone main menu button on the midpoint between the two button slots, for
			// example x 100 and 300 gives 200. This reads the replay button's position, so it must
			// come before that button is destroyed.
			if (MainMenuButton != null) {
				MainMenuButton.transform.position = new Vector3((MainMenuButton.transform.position.x + replayButtonObj.transform.position.x) / 2, MainMenuButton.transform.position.y, MainMenuButton.transform.position.z);
			}
			GameObject.Destroy(replayButtonObj);
		}
		if (mMode == DialogMode.CommonOptions) {
			FullscreenToggle = CurrentPanel.transform.Find("fullscreen_toggle").GetComponent<Toggle>();
			FullscreenToggle.transform.Find("Label").GetComponent<Text>().text = localization.getString("full_screen");
			FullscreenToggle.isOn = GameScript.ProfileMgr.getBool("fullscreen");
			FullscreenToggle.onValueChanged.AddListener(handleFullscreenToggleValueChanged);
			CursorToggle = CurrentPanel.transform.Find("cursor_toggle").GetComponent<Toggle>();
			CursorToggle.transform.Find("Label").GetComponent<Text>().text = localization.getString("custom_cursor");
			CursorToggle.isOn = GameScript.ProfileMgr.getBool("customcursor");
			CursorToggle.onValueChanged.AddListener(handleCursorToggleValueChanged);
		}

		CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>().addListener(handleCloseClick);
		
		applyAppear(true, false);
		// Lets handleHide detach the joystick handler and itself once the window hides.
		OnHide += handleHide;
		
		// With a joystick the SFX slider starts highlighted; without one nothing is highlighted.
		if (Joystick.Impl.Enabled) {
			Joystick.Impl.EventFunc += handleJoystick;
			mSelectedOption = SelectedOption.SfxSlider;
		} else {
			mSelectedOption = SelectedOption.None;
		}
		updateSelection();
	}

	void updateSelection()
	{
		if (SfxSliderSelection != null) {
			SfxSliderSelection.enabled = (mSelectedOption == SelectedOption.SfxSlider);
		}
		if (MusicSliderSelection != null) {
			MusicSliderSelection.enabled = (mSelectedOption == SelectedOption.MusicSlider);
		}
	}

	void handleCloseClick()
	{
		base.hide(false);
	}

	void handleMusicSliderChanged(float value)
	{
		// Converts the 0–1 slider value to a clamped integer percentage by truncation, for example
		// 0.537 becomes 53. The value is kept in the profile but is only saved at the end of a
		// drag.
		GameScript.ProfileMgr.set("music", Mathf.Clamp((int)(value * 100), 0, 100));
		MusicScript.updateVolume(1);
	}

	void handleMusicSliderBeginDrag(float value)
	{
	}

	/// <summary>
	/// Applies the final value and then saves, so intermediate drag values are never written to
	/// storage.
	/// </summary>
	void handleMusicSliderEndDrag(float value)
	{
		handleMusicSliderChanged(value);
		GameScript.ProfileMgr.save();
	}

	void handleSfxSliderChanged(float value)
	{
		// The profile stores a percentage under "sound", while the preview AudioSource takes the
		// raw 0–1 value, so the looping preview follows the slider directly.
		GameScript.ProfileMgr.set("sound", Mathf.Clamp((int)(value * 100), 0, 100));
		AudioSource.volume = value;
		GameScript.updateSoundVolume();
	}

	void handleSfxSliderBeginDrag(float value)
	{
		// Starts the looping preview only on the first begin-drag of a drag.
		if (!SfxDragMode) {
			SfxDragMode = true;
			AudioSource.clip = MagicLoopClip;
			AudioSource.loop = true;
			AudioSource.Play();
			AudioSource.volume = value;
		}
		handleSfxSliderChanged(value);
	}

	void handleSfxSliderEndDrag(float value)
	{
		// Stops the preview, clears drag mode so the next drag restarts it, and saves the profile.
		if (AudioSource.isPlaying) {
			AudioSource.Stop();
		}
		SfxDragMode = false;
		GameScript.ProfileMgr.save();
	}

	void handleMainMenuClick()
	{
		// Hides the window before the main menu is loaded.
		hide(true);
		if (MahjongUI != null) {
			MahjongUI.loadMainMenu();
		}
	}

	void handleReplayClick()
	{
		if (MahjongUI != null) {
			MahjongUI.MahjongScript.replayCurrentMahjong();
		}
	}

	void handleFullscreenToggleValueChanged(bool fullscreen)
	{
		// Saves before reloading the active scene, because the reload rebuilds the scene and this
		// panel with it.
		GameScript.ProfileMgr.set("fullscreen", fullscreen);
		GameScript.ProfileMgr.save();
		RenderHelper.refreshResolution(fullscreen);
		String sceneName = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(sceneName);
	}

	void handleCursorToggleValueChanged(bool customcursor)
	{
		GameScript.ProfileMgr.set("customcursor", customcursor);
		GameScript.ProfileMgr.save();
		// Saves, then lets CursorScript apply the new custom-cursor setting.
		CursorScript.checkCursorVisible(GameScript);
	}

	void handleHide(bool success)
	{
		if (Joystick.Impl.Enabled) {
			Joystick.Impl.EventFunc -= handleJoystick;
		}
		OnHide -= handleHide;
	}

	/// <summary>
	/// Handles only left-stick events and the main menu button. The stick direction is found by
	/// normalising it and taking its dot product with each axis. A dot product of at most cos 135°
	/// (about -0.707) means the stick lies within 45° of the opposite direction. So a dot with
	/// (1,0) that passes the test means the stick points left: a stick at (-1,0) gives -1, and the
	/// slider goes down.
	/// </summary>
	void handleJoystick(Joystick.ButtonState button, Vector2 analogStickL, Vector2 analogStickR)
	{
		if (button.Button == Joystick.ButtonType.StickL) {
			bool drag = false;
			// On release, no value changes; only a running SFX drag is ended below.
			if (button.PressState != Joystick.ButtonPressState.JustUnpressed) {
				const float angle135InRadians = Mathf.Deg2Rad * 135.0f;
				float cosa = Mathf.Cos(angle135InRadians);
				
				analogStickL.Normalize();
				if (Vector2.Dot(new Vector2(1, 0), analogStickL) <= cosa) {
					Slider slider = null;
					if (mSelectedOption == SelectedOption.SfxSlider) {
						slider = SfxSlider;
						if (button.PressState == Joystick.ButtonPressState.JustPressed) {
							drag = true;
						}
					} else if (mSelectedOption == SelectedOption.MusicSlider) {
						slider = MusicSlider;
					}
					if (slider != null) {
						float newValue = slider.value;
						// Steps by 0.05 and clamps at 0, so 0.03 becomes 0. Assigning slider.value
						// fires onValueChanged, so the profile and volume update through the same
						// handler as a mouse drag.
						newValue -= 0.05f;
						if (newValue < 0) {
							newValue = 0;
						}
						slider.value = newValue;
					}
				} else if (Vector2.Dot(new Vector2(-1, 0), analogStickL) <= cosa) {
					Slider slider = null;
					if (mSelectedOption == SelectedOption.SfxSlider) {
						slider = SfxSlider;
						if (button.PressState == Joystick.ButtonPressState.JustPressed) {
							drag = true;
						}
					} else if (mSelectedOption == SelectedOption.MusicSlider) {
						slider = MusicSlider;
					}
					if (slider != null) {
						float newValue = slider.value;
						// Right steps up by 0.05 and clamps at 1, so 0.98 becomes 1.
						newValue += 0.05f;
						if (newValue > 1) {
							newValue = 1;
						}
						slider.value = newValue;
					}
				} else if (Vector2.Dot(new Vector2(0, 1), analogStickL) <= cosa) {
					// A stick pointing to negative y moves the highlight from the SFX slider to
					// the music slider. Positive y moves it back below.
					if (mSelectedOption == SelectedOption.SfxSlider) {
						mSelectedOption = SelectedOption.MusicSlider;
						updateSelection();
						SoundManager.playSound("click");
					}
				} else if (Vector2.Dot(new Vector2(0, -1), analogStickL) <= cosa) {
					if (mSelectedOption == SelectedOption.MusicSlider) {
						mSelectedOption = SelectedOption.SfxSlider;
						updateSelection();
						SoundManager.playSound("click");
					}
				}
			}
			// A fresh press left or right on the SFX slider starts the preview drag. Releasing
			// while drag mode is set stops the preview and saves the profile.
			if (drag) {
				handleSfxSliderBeginDrag(SfxSlider.value);
			} else if (button.PressState == Joystick.ButtonPressState.JustUnpressed && SfxDragMode) {
				handleSfxSliderEndDrag(SfxSlider.value);
			}
		} else if (button.PressState == Joystick.ButtonPressState.JustPressed && MainMenuButton != null && button.Button == MainMenuButton.JoystickButton) {
			handleMainMenuClick();
		}
	}
}
