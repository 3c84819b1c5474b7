/*
 * Drives the level map scene: it selects and launches levels, shows achievement and level hints,
 * animates unlocked regions and the rainbow, and opens modal windows over a fader. Start() looks
 * up scene objects, caches the level sprites and button positions, and reads the unlocked level
 * and selection from the profile. It then starts the region, instruction and rainbow coroutines.
 * After that, touch, mouse and joystick input flow through processInputState and handleJoystick
 * into the selection, hint and window methods. mCurrentWindow is shared state: while it is
 * non-null, joystick input goes to the window and the region and rainbow fades pause.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class MapUI : MonoBehaviour {

	public MapUI() {
	}

	/// <summary>
	/// Casts a ray from the camera through a screen point onto PlaneCollider, up to distance 100,
	/// and drops z from the hit point. Scroll deltas and drag distances are measured in these plane
	/// units, not in pixels.
	/// </summary>
	public Vector2 hitBackPlane(Vector2 pos) {
		Ray ray = CameraCtrl.Camera.ScreenPointToRay(pos);
		RaycastHit hit;
		PlaneCollider.Raycast(ray, out hit, 100);
		return hit.point;
	}

	public void bringFaderToFront() {
		if (mFaderScript != null) {
			mFaderScript.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Brings the fader to the top of the canvas before showing it, so it covers the buttons. It
	/// passes handleFaderClicked, so a click on the fader closes the topmost window.
	/// </summary>
	private void showFader() {
		bringFaderToFront();
		if (mFaderScript != null) {
			mFaderScript.startShowing(handleFaderClicked, 0.0f, 0.5f, 4.0f);
		}
	}

	private void hideFader() {
		if (mFaderScript != null) {
			mFaderScript.startHiding();
		}
	}

	/// <summary>
	/// Each show* window method follows the same order. It shows the fader, hides any open window,
	/// opens the new one, subscribes onHide, records it in mCurrentWindow and slides the buttons
	/// out. onHide later reverses the fader, window and button steps.
	/// </summary>
	public void showInstructions() {
		string textDataName = "instructions.map";
		showFader();
		mCurrentWindow?.hide(false);
		var inst = new InstructionsWindow();
		inst.Caption = GameScript.Localization.getString("instructions");
		inst.TextData = GameScript.Localization.getString(textDataName);
		inst.show();
		inst.OnHide += onHide;
		mCurrentWindow = inst;
		buttonsShow(false);
	}

	public void showRichDifficulty() {
		showFader();
		mCurrentWindow?.hide(false);
		var difficulty = new RichDifficultyWindow();
		difficulty.show();
		difficulty.OnHide += onHide;
		mCurrentWindow = difficulty;
		buttonsShow(false);
	}

	public void showDifficulty() {
		showFader();
		mCurrentWindow?.hide(false);
		var difficulty = new DifficultyWindow();
		difficulty.show();
		difficulty.OnHide += onHide;
		mCurrentWindow = difficulty;
		buttonsShow(false);
	}

	/// <summary>
	/// Sets each level sprite's glow and star icons. Glow is 1 for the selected level, 0.5 for
	/// other unlocked levels (index up to MaxLevel) and 0 for locked ones. Stars are only ever
	/// deactivated here.
	/// </summary>
	private void updateLevels() {
		for (int i = 0; i < GameScript.GamePlay.Levels.Length; ++i) {
			string levelName = GameScript.GamePlay.Levels[i].Name;
			SpriteRenderer spriteRenderer = getLevelSprite(levelName).Key;
			if (spriteRenderer == null) {
				continue;
			}

			float glowPower = 0.0f;

			GameObject stars = spriteRenderer.transform.Find("stars").gameObject;
			if (i <= MaxLevel) {
				glowPower = (i == SelectedIndex) ? 1.0f : 0.5f;

				int bestResult = GameScript.ProfileMgr.getTotalBestResult(i);
				int levelMahjongs = GameScript.GamePlay.Levels[i].Mahjongs;
				// Integer division gives 0 to 3 stars. For example, a best result of 9 on a level
				// with 4 mahjongs gives 2, so only star3 is turned off.
				int starsCount = bestResult / levelMahjongs;
				for (int j = starsCount + 1; j <= 3; ++j) {
					stars.transform.Find(string.Format("star{0}", j)).gameObject.SetActive(false);
				}
			} else {
				// Locked levels lose both the star and its shadow for all three slots.
				for (int j = 1; j <= 3; ++j) {
					stars.transform.Find(string.Format("starshadow{0}", j)).gameObject.SetActive(false);
					stars.transform.Find(string.Format("star{0}", j)).gameObject.SetActive(false);
				}
			}
			spriteRenderer.material.SetFloat("_GlowPower", glowPower);
		}
	}

	/// <summary>
	/// Labels each level with its 1-based number through a child named "&lt;level&gt;ndx". Levels
	/// without that child are skipped. Sorting order 10 draws the number above the sprites.
	/// </summary>
	private void updateLevelIndices() {
		Transform levelsRoot = GameObject.Find("levels").transform;
		for (int i = 0; i < GameScript.GamePlay.Levels.Length; ++i) {
			string levelName = GameScript.GamePlay.Levels[i].Name;
			Transform ndTransform = levelsRoot.Find(string.Format("{0}ndx", levelName));
			if (ndTransform == null) {
				continue;
			}
			TextMesh textMesh = ndTransform.GetComponent<TextMesh>();
			textMesh.text = (i + 1).ToString();
			ndTransform.GetComponent<Renderer>().sortingOrder = 10;
		}
	}

	/// <summary>
	/// Plays an animator trigger on each stella whose achievement is reached: "reach" if it was
	/// just reached, "reached" otherwise. A just-reached achievement is then passed to reach(name,
	/// false). Unreached stellas have their sparkle child hidden.
	/// </summary>
	private void updateStellas() {
		GameObject stellaRoot = GameObject.Find("stellas");
		if (stellaRoot == null) {
			return;
		}
		var stellaDisabled = Resources.Load("gfx/ui/stella_dis", typeof(Sprite)) as Sprite;
		for (int i = 0; i < GameScript.AchievementMgr.Achievements.Length; ++i) {
			string name = GameScript.AchievementMgr.Achievements[i];
			Transform stella = stellaRoot.transform.Find(string.Format("stella{0}", i));
			if (stella == null) {
				continue;
			}
			if (GameScript.AchievementMgr.isReached(name)) {
				bool justReached = GameScript.AchievementMgr.isJustReached(name);
				stella.GetComponent<Animator>().SetTrigger(justReached ? "reach" : "reached");
				if (justReached) {
					GameScript.AchievementMgr.reach(name, false);
				}
			} else {
				stella.Find("sparkle").gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Linear search of LevelSprites by GameObject name. It returns a pair of nulls when nothing
	/// matches, including for an empty name, so callers must null-check Key or Value.
	/// </summary>
	private KeyValuePair<SpriteRenderer, Animator> getLevelSprite(string levelName) {
		foreach (KeyValuePair<SpriteRenderer, Animator> kv in LevelSprites) {
			if (kv.Key.name == levelName) {
				return kv;
			}
		}
		return new KeyValuePair<SpriteRenderer, Animator>(null, null);
	}

	/// <summary>
	/// The order matters. GameScript must be found before any localized text. Button positions are
	/// captured before any slide animation moves them. MaxLevel and SelectedIndex must be set
	/// before updateLevels and initStickMaps.
	/// </summary>
	void Start() {
		InputHandler = new InputHandler();
		GameScript = GameObject.Find("game").GetComponent<GameScript>();

		GameObject camera = GameObject.Find("camera");
		Camera cameraCom = camera.GetComponent<Camera>();
		CameraCtrl = new CameraCtrl(cameraCom);

		PlaneCollider = GameObject.Find("planecollider").GetComponent<Collider>();

		mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();

		// The fader is created from a prefab under the canvas. The false argument keeps its layout
		// relative to the canvas.
		var faderPrefab = Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject)) as GameObject;
		mFader = Instantiate(faderPrefab);
		mFader.transform.SetParent(mCanvas.transform, false);
		mFader.name = "ui_fader";
		mFaderScript = mFader.GetComponent<UIFaderScript>();
		mFaderScript.Speed = 1.0f;

		MenuButton = GameObject.Find("menu_button").GetComponent<SimpleButtonScript>();
		MenuButton.setText(GameScript.Localization.getString("menu"));
		MenuButton.addListener(handleMenuClick);
		MenuButtonInitPosition = MenuButton.transform.position;
		MenuButton.setVisible(false);

		PlayButton = GameObject.Find("play_button").GetComponent<SimpleButtonScript>();
		PlayButton.setText(GameScript.Localization.getString("play"));
		PlayButton.addListener(handlePlayClick);
		PlayButtonInitPosition = PlayButton.transform.position;
		PlayButton.setVisible(false);

		InstructionsButton = GameObject.Find("instructions_button").GetComponent<SimpleButtonScript>();
		// With a gamepad the button gets no text or listener; it is hidden below and buttonsShow(true)
		// keeps it hidden.
		if (Joystick.Impl.Enabled) {
			InstructionsButton.setVisible(false);
		} else {
			InstructionsButton.setText(GameScript.Localization.getString("instructions"));
			InstructionsButton.addListener(handleInstructionsClick);
		}
		InstructionsButtonInitPosition = InstructionsButton.transform.position;
		InstructionsButton.setVisible(false);

		DifficultyButton = GameObject.Find("difficulty_button").GetComponent<SimpleButtonScript>();
		if (Joystick.Impl.Enabled) {
			DifficultyButton.setVisible(false);
		} else {
			updateDifficultyButtonText();
			DifficultyButton.addListener(handleDifficultyClick);
		}
		DifficultyButtonInitPosition = DifficultyButton.transform.position;

		AchievementHintScript = GameObject.Find("achievement_hint").GetComponent<AchievementHintScript>();
		LevelHintScript = GameObject.Find("level_hint").GetComponent<LevelHintScript>();

		List<KeyValuePair<SpriteRenderer, Animator>> levelSprites =
			new List<KeyValuePair<SpriteRenderer, Animator>>();
		Transform levelsRoot = GameObject.Find("levels").transform;
		foreach (GamePlay.LevelInfo levelInfo in GameScript.GamePlay.Levels) {
			Transform levelTransform = levelsRoot.Find(levelInfo.Name);
			SpriteRenderer spriteRenderer = levelTransform.GetComponent<SpriteRenderer>();
			Animator animator = levelTransform.GetComponent<Animator>();
			levelSprites.Add(new KeyValuePair<SpriteRenderer, Animator>(spriteRenderer, animator));
		}
		LevelSprites = levelSprites.ToArray();

		MaxLevel = GameScript.ProfileMgr.getInt("maxlevel");
		// Falls back to level 0 when the current level name is not found and getLevelIndex returns
		// -1.
		SelectedIndex = Mathf.Max(0, GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName));

		updateLevels();
		updateLevelIndices();

		StellaSelection =
			GameObject.Find("stellas").transform.Find("stellasel").GetComponent<SpriteRenderer>();
		StellaSelection.enabled = false;
		updateStellas();

		bool mapInstrShown = false;
		// On the first visit the instructions open after a short delay, and the "mapshown" flag is
		// saved at once so they appear only once. Otherwise the buttons slide in directly.
		if (!GameScript.ProfileMgr.getBool("mapshown")) {
			StartCoroutine(showInstructionsCoroutine());
			GameScript.ProfileMgr.set("mapshown", true);
			GameScript.ProfileMgr.save();
			mapInstrShown = true;
		} else {
			buttonsShow(true);
		}

		// region animation
		bool gameCompleted = GameScript.ProfileMgr.getBool("completed");

		GameObject map = GameObject.Find("map");
		// Each region covers two levels, so Regions[i - 1] holds region i, matching the scene
		// objects citymap{i} and regparticles{i}.
		int totalRegions = GameScript.GamePlay.Levels.Length / 2;
		Regions = new SpriteRenderer[totalRegions];
		RegionParticles = new ParticleSystem[totalRegions];
		for (int i = 1; i <= totalRegions; ++i) {
			SpriteRenderer regionSprite =
				map.transform.Find(string.Format("citymap{0}", i)).GetComponent<SpriteRenderer>();
			Regions[i - 1] = regionSprite;

			ParticleSystem regionParticles =
				map.transform.Find(string.Format("regparticles{0}", i)).GetComponent<ParticleSystem>();
			RegionParticles[i - 1] = regionParticles;
		}
		bool muffleDown = false;
		// A completed game passes the full level count, so every region reaches full glow.
		if (gameCompleted) {
			muffleDown = regionAppear(GameScript.GamePlay.Levels.Length, mapInstrShown);
		} else {
			muffleDown = regionAppear(MaxLevel, mapInstrShown);
		}

		Rainbow = map.transform.Find("rainbow").GetComponent<SpriteRenderer>();
		Rainbow.enabled = false;
		if (gameCompleted) {
			StartCoroutine(rainbowAppearCoroutine());
		}

		MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
		// When a region animation will run, it muffles the music and later selects the "game"
		// group itself, so that group is not selected here.
		if (!muffleDown) {
			MusicScript.selectGroup("game", string.Empty, false);
		}

		initStickMaps();

		// Must be paired with the unsubscribe in OnDestroy, or the joystick would keep calling
		// into a destroyed map.
		if (Joystick.Impl.Enabled) {
			Joystick.Impl.EventFunc += handleJoystick;
		}
	}

	void Update() {
		CameraCtrl.update(Time.deltaTime);
	}

	void LateUpdate() {
		// Input is processed after all Update calls, with processInputState as the per-frame
		// callback.
		InputHandler.update(processInputState);
	}

	void OnDestroy() {
		if (Joystick.Impl.Enabled) {
			Joystick.Impl.EventFunc -= handleJoystick;
		}
	}

	/// <summary>
	/// Camera scrolling and zooming are only active on handheld and console devices.
	/// </summary>
	static public bool ScrollEnabled {
		get {
			return PlatformHelper.DeviceType == DeviceType.Handheld ||
				PlatformHelper.DeviceType == DeviceType.Console;
		}
	}

	/// <summary>
	/// Sets every region's glow and starts an appear animation for the one region still being
	/// unlocked. It returns true when that animation will brighten the region noticeably, which
	/// also means the music will be muffled.
	/// </summary>
	private bool regionAppear(int reachedLevel, bool waitForInstructions) {
		bool muffleDown = false;
		for (int i = 1; i <= 7; ++i) {
			// The region whose index equals (reachedLevel - 1) / 2 is the one still being
			// unlocked; each region covers two levels. With reachedLevel 5, region 3 (i = 3) is
			// the uncompleted one.
			bool uncompleted = (i - 1) == ((reachedLevel - 1) / 2);
			// Alpha ramps over two levels per region; e.g. reachedLevel 5 gives region 3 a value
			// of (5 - 4) / 2 = 0.5 and region 1 a clamped 1.0.
			float alpha = Mathf.Clamp01((reachedLevel - (i - 1) * 2.0f) / 2.0f);
			// Integer division truncates toward zero. With reachedLevel 0, (0 - 1) / 2 is 0, so
			// region 1 is uncompleted with alpha 0 and glow -0.5. With reachedLevel 6, region 3 is
			// uncompleted with alpha 1 and animates from 0.5 to 1.
			Regions[i - 1].material.SetFloat("_GlowPower", uncompleted ? alpha - 0.5f : alpha);
			if (uncompleted) {
				float fromAlpha = Mathf.Clamp01(alpha - 0.5f);
				float toAlpha = alpha;
				if (toAlpha - fromAlpha > 0.001f) {
					muffleDown = true;
				}
				StartCoroutine(regionAppearCoroutine(
						RegionParticles[i - 1], Regions[i - 1], fromAlpha, toAlpha, waitForInstructions));
			}
		}
		return muffleDown;
	}

	/// <summary>
	/// Builds joystick navigation graphs. Levels 0 through MaxLevel inclusive become level nodes,
	/// so MaxLevel must be below the level count. The initial node is the selected level.
	/// </summary>
	private void initStickMaps() {
		Transform levelsRoot = GameObject.Find("levels").transform;
		List<GameObject> levels = new List<GameObject>();
		for (int i = 0; i <= MaxLevel; ++i) {
			string name = GameScript.GamePlay.Levels[i].Name;
			levels.Add(levelsRoot.Find(name).gameObject);
		}
		StickMapLevel.initNodes(levels.ToArray());

		StickMapLevel.SelectedNode =
			StickMapLevel.getNode(GameScript.GamePlay.Levels[SelectedIndex].Name);

		GameObject stellaRoot = GameObject.Find("stellas");
		List<GameObject> stellas = new List<GameObject>();
		if (stellaRoot != null) {
			int hiddenStellaBits = 0;
			if (Joystick.Impl.Enabled) {
				// Bit flags for stellas that are left out of joystick navigation.
				hiddenStellaBits = (1 << 8) | (1 << 7) | (1 << 5);
			}

			for (int i = 0; i < GameScript.AchievementMgr.Achievements.Length; ++i) {
				Transform stella = stellaRoot.transform.Find(string.Format("stella{0}", i));
				if (stella == null) {
					continue;
				}
				// Stella i is skipped when bit i is set in the mask.
				if ((hiddenStellaBits & (1 << i)) != 0) {
					continue;
				}
				stellas.Add(stella.gameObject);
			}
			StickMapStella.initNodes(stellas.ToArray());
		}
	}

	/// <summary>
	/// The difficulty window can change GameScript.HardMode, so onHide calls this again.
	/// </summary>
	private void updateDifficultyButtonText() {
		if (DifficultyButton != null) {
			DifficultyButton.setText(GameScript.HardMode
					? GameScript.Localization.getString("difficulty.hard")
					: GameScript.Localization.getString("difficulty.easy"));
		}
	}

	/// <summary>
	/// Called once per frame by InputHandler with the current and previous state. Pointers over UI
	/// elements are ignored, so buttons do not also tap the map.
	/// </summary>
	void processInputState(InputHandler.InputState state, InputHandler.InputState lastState) {
		var currentEventSystem = EventSystem.current;
		if (currentEventSystem.IsPointerOverGameObject()) {
			return;
		}

		Vector2 currWorldPosition = hitBackPlane(InputHandler.Position);
		// State changes are treated as touch events. Entering Navigate is a press. Leaving
		// Navigate for Scroll or None is a release.
		if (state != lastState) {
			switch (state) {
			case InputHandler.InputState.Navigate:
				onSingleTouchDown();
				break;
			case InputHandler.InputState.Scroll:
				if (lastState == InputHandler.InputState.Navigate) {
					onSingleTouchUp();
				}
				break;
			case InputHandler.InputState.None:
				if (lastState == InputHandler.InputState.Navigate) {
					onSingleTouchUp();
				}
				break;
			}
		} else {
			// Desktop mouse hover with no button held updates the hints and level highlight every
			// frame.
			if (PlatformHelper.DeviceType == DeviceType.Desktop && !Joystick.Impl.Enabled
					&& state == InputHandler.InputState.None) {
				showAchievementHint(focusStella());
				showLevelHint(focusLevelGO());
				highlightLevel(focusLevel());
			}

			InputHandler.InputState newState = InputHandler.InputState.None;

			Vector2 lastWorldPosition = hitBackPlane(InputHandler.PositionLast);
			Vector2 delta;
			switch (state) {
			case InputHandler.InputState.Scroll:
				if (ScrollEnabled && !InputHandler.SkipScrolling) {
					delta = currWorldPosition - lastWorldPosition;
					// Moves the camera opposite the pointer's world delta, so the map follows the
					// finger.
					CameraCtrl.translate(-delta.x, -delta.y);
				}
				break;
			case InputHandler.InputState.Navigate:
				if (ScrollEnabled) {
					Vector2 beginWorldPosition = hitBackPlane(InputHandler.BeginNavigatePosition);
					delta = currWorldPosition - beginWorldPosition;
					// A press that drifts more than 0.2 plane units from where it began turns into
					// a scroll. Once the state reads Scroll, the change branch above treats it as
					// a release.
					if (delta.magnitude > 0.2f) {
						newState = InputHandler.InputState.Scroll;
					}
				}
				break;
			}

			if (ScrollEnabled) {
				// Pinch zoom is doubled and ignored below a 0.001 dead zone.
				if (Mathf.Abs(InputHandler.RelativeZoom) > 0.001f) {
					CameraCtrl.zoom(InputHandler.RelativeZoom * 2.0f);
				}
			}

			if (newState != InputHandler.InputState.None) {
				InputHandler.switchToState(newState, processInputState);
			}
		}
	}

	/// <summary>
	/// A tap on an unlocked level selects it; a second tap on the already selected level starts it.
	/// Locked levels are passed over. If no unlocked level was hit, touch devices show hints for
	/// what lies under the finger.
	/// </summary>
	private void onSingleTouchDown() {
		Collider2D[] colls = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
		if (colls != null) {
			foreach (Collider2D coll in colls) {
				int index = GameScript.GamePlay.getLevelIndex(coll.name);
				if (index != -1 && index <= MaxLevel) {
					if (SelectedIndex != index) {
						SelectedIndex = index;
						updateLevels();
					} else {
						handlePlayClick();
					}
					SoundManager.playSound("click");
					return;
				}
			}
			if (PlatformHelper.DeviceType == DeviceType.Handheld ||
					PlatformHelper.DeviceType == DeviceType.Console) {
				showAchievementHint(focusStella());
				showLevelHint(focusLevelGO());
			}
		}
	}

	private Collider2D focusStella() {
		Collider2D[] colls = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
		if (colls == null) {
			return null;
		}
		foreach (Collider2D coll in colls) {
			// Matches any collider whose name starts with "stella".
			if (coll.name.IndexOf("stella") == 0) {
				return coll;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first unlocked level collider under the pointer and keeps looking past locked
	/// ones.
	/// </summary>
	private Collider2D focusLevelGO() {
		Collider2D[] colls = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
		if (colls == null) {
			return null;
		}
		foreach (Collider2D coll in colls) {
			int index = GameScript.GamePlay.getLevelIndex(coll.name);
			if (index != -1 && index <= MaxLevel) {
				return coll;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike focusLevelGO, this stops at the first level collider found. It returns an empty
	/// string if that level is locked.
	/// </summary>
	private string focusLevel() {
		Collider2D[] colls = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
		if (colls == null) {
			return string.Empty;
		}
		foreach (Collider2D coll in colls) {
			int index = GameScript.GamePlay.getLevelIndex(coll.name);
			if (index != -1) {
				return (index <= MaxLevel) ? coll.name : string.Empty;
			}
		}
		return string.Empty;
	}

	private void onSingleTouchUp() {
		if (PlatformHelper.DeviceType == DeviceType.Handheld ||
				PlatformHelper.DeviceType == DeviceType.Console) {
			hideAchievementHint();
			hideLevelHint();
		}
	}

	/// <summary>
	/// Window OnHide callback: removes the fader, clears mCurrentWindow so paused fades resume,
	/// refreshes the difficulty text and slides the buttons back in.
	/// </summary>
	private void onHide(bool successfully) {
		hideFader();
		mCurrentWindow = null;
		if (!Joystick.Impl.Enabled) {
			updateDifficultyButtonText();
		}
		buttonsShow(true);
	}

	/// <summary>
	/// Reads the achievement index from the name suffix, so "stella4" gives 4. The hint is rebuilt
	/// only when hidden or showing another stella, which avoids redrawing it every hover frame. A
	/// null argument hides the hint.
	/// </summary>
	private void showAchievementHintGO(GameObject stella) {
		if (stella != null) {
			int achievementIndex =
				int.Parse(stella.name.Substring("stella".Length));
			if (!AchievementHintScript.Visible ||
					AchievementHintScript.AchievementIndex != achievementIndex) {
				string achievementName =
					GameScript.AchievementMgr.Achievements[achievementIndex];
				string title =
					GameScript.Localization.getString(string.Format("ach{0}.title", achievementIndex));
				string descr =
					GameScript.Localization.getString(string.Format("ach{0}.descr", achievementIndex));
				bool reached = GameScript.AchievementMgr.isReached(achievementName);
				AchievementHintScript.show(title, descr, reached, stella.transform.position);
				AchievementHintScript.AchievementIndex = achievementIndex;
			}
		} else {
			hideAchievementHint();
		}
	}

	private void showAchievementHint(Collider2D stella) {
		if (stella != null) {
			showAchievementHintGO(stella.gameObject);
		} else {
			showAchievementHintGO(null);
		}
	}

	private void hideAchievementHint() {
		if (AchievementHintScript.Visible) {
			AchievementHintScript.hide();
		}
	}

	private void showLevelHintGO(GameObject level) {
		if (level != null) {
			int levelIndex = GameScript.GamePlay.getLevelIndex(level.name);
			if (!LevelHintScript.Visible || LevelHintScript.LevelIndex != levelIndex) {
				// The hint compares the total best result against three per mahjong. For example,
				// 4 mahjongs give a maximum of 12.
				int maxStarsCount = GameScript.GamePlay.Levels[levelIndex].Mahjongs * 3;
				int starsCount = GameScript.ProfileMgr.getTotalBestResult(levelIndex);
				LevelHintScript.show(starsCount, maxStarsCount, level.transform.position);
				LevelHintScript.LevelIndex = levelIndex;
			}
		} else {
			hideLevelHint();
		}
	}

	private void showLevelHint(Collider2D level) {
		if (level != null) {
			showLevelHintGO(level.gameObject);
		} else {
			showLevelHintGO(null);
		}
	}

	private void hideLevelHint() {
		if (LevelHintScript.Visible) {
			LevelHintScript.hide();
		}
	}

	/// <summary>
	/// Turns the "focused" flag off on the previous level and on for the new one. An empty name
	/// just clears the focus. FocusedLevel starts empty, so the first lookup finds nothing.
	/// </summary>
	private void highlightLevel(string levelName) {
		if (FocusedLevel == levelName) {
			return;
		}

		Animator animator = getLevelSprite(FocusedLevel).Value;
		if (animator != null) {
			animator.SetBool("focused", false);
		}

		animator = string.IsNullOrEmpty(levelName) ? null : getLevelSprite(levelName).Value;
		if (animator != null) {
			animator.SetBool("focused", true);
		}

		FocusedLevel = levelName;
	}

	private void handleMenuClick() {
		StartCoroutine(mainMenuCoroutine());
	}

	/// <summary>
	/// Switches the current level, clears IspyData and saves only when the selection differs from
	/// the level already loaded. Then it fades out and loads the mahjong scene.
	/// </summary>
	private void handlePlayClick() {
		int index = GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName);
		if (SelectedIndex != -1 && SelectedIndex != index) {
			GameScript.selectLevel(SelectedIndex);
			GameScript.IspyData = null;
			GameScript.saveGame();
		}

		StartCoroutine(playCoroutine());
	}

	private void handleInstructionsClick() {
		showInstructions();
	}

	private void handleDifficultyClick() {
		showRichDifficulty();
	}

	/// <summary>
	/// Fades fully to black and slides the buttons out, then loads the scene after half a second.
	/// </summary>
	private IEnumerator mainMenuCoroutine() {
		mFaderScript.startShowing(null, 0.0f, 1.0f, 2.0f);
		buttonsShow(false);
		yield return new WaitForSeconds(0.5f);
		UnityEngine.SceneManagement.SceneManager.LoadScene("mainmenu");
	}

	private IEnumerator playCoroutine() {
		MusicScript.muffleDown();
		mFaderScript.startShowing(null, 0.0f, 1.0f, 2.0f);
		buttonsShow(false);
		yield return new WaitForSeconds(0.5f);
		UnityEngine.SceneManagement.SceneManager.LoadScene("mahjong");
	}

	/// <summary>
	/// Walks the Overlap chain to the topmost window, so a fader click closes only the window on
	/// top.
	/// </summary>
	private void handleFaderClicked() {
		UIWindow window = mCurrentWindow;
		if (window == null) {
			return;
		}
		while (window.Overlap != null) {
			window = window.Overlap;
		}
		if (window != null) {
			window.hide(false);
		}
	}

	/// <summary>
	/// Stops any running slide so two animations do not fight over the button positions.
	/// </summary>
	private void buttonsShow(bool show) {
		if (ButtonsCoroutine != null) {
			StopCoroutine(ButtonsCoroutine);
		}
		ButtonsCoroutine = StartCoroutine(buttonsShowCoroutine(show));
	}

	/// <summary>
	/// Slides the four buttons between their start positions and offsets of QuitBkHideShift, each
	/// toward its own corner. Progress grows by 3 per second, so a slide takes about a third of a
	/// second. Showing moves from the offset to the start position; hiding moves the other way.
	/// </summary>
	private IEnumerator buttonsShowCoroutine(bool show) {
		if (show) {
			MenuButton.setVisible(true);
			PlayButton.setVisible(true);
			// Hidden for a joystick, as at start.
			InstructionsButton.setVisible(!Joystick.Impl.Enabled);
			DifficultyButton.setVisible(!Joystick.Impl.Enabled);

			MenuButton.Animator.SetTrigger("show");
			PlayButton.Animator.SetTrigger("show");
			InstructionsButton.Animator.SetTrigger("show");
			DifficultyButton.Animator.SetTrigger("show");
		}

		bool finished = false;
		float progress = 0.0f;

		Vector3 menuButtonTarget = MenuButtonInitPosition +
				new Vector3(MainMenuUI.QuitBkHideShift.x, MainMenuUI.QuitBkHideShift.y);
		Vector3 playButtonTarget = PlayButtonInitPosition +
				new Vector3(MainMenuUI.QuitBkHideShift.x, -MainMenuUI.QuitBkHideShift.y);
		Vector3 instructionsButtonTarget = InstructionsButtonInitPosition +
				new Vector3(-MainMenuUI.QuitBkHideShift.x, MainMenuUI.QuitBkHideShift.y);
		Vector3 difficultyButtonTarget = DifficultyButtonInitPosition +
				new Vector3(-MainMenuUI.QuitBkHideShift.x, MainMenuUI.QuitBkHideShift.y);

		while (!finished) {
			progress += Time.deltaTime * 3.0f;
			if (progress >= 1.0f) {
				progress = 1.0f;
				finished = true;
			}

			float alpha = show ? (1.0f - progress) : progress;

			MenuButton.transform.position =
				Vector3.Lerp(MenuButtonInitPosition, menuButtonTarget, alpha);
			PlayButton.transform.position =
				Vector3.Lerp(PlayButtonInitPosition, playButtonTarget, alpha);
			InstructionsButton.transform.position =
				Vector3.Lerp(InstructionsButtonInitPosition, instructionsButtonTarget, alpha);
			DifficultyButton.transform.position =
				Vector3.Lerp(DifficultyButtonInitPosition, difficultyButtonTarget, alpha);

			yield return null;
		}

		// Buttons become invisible only after sliding out fully.
		if (!show) {
			MenuButton.setVisible(false);
			PlayButton.setVisible(false);
			InstructionsButton.setVisible(false);
			DifficultyButton.setVisible(false);
		}

		ButtonsCoroutine = null;
	}

	private IEnumerator showInstructionsCoroutine() {
		yield return new WaitForSeconds(0.25f);
		showInstructions();
	}

	/// <summary>
	/// Waits for the instructions window to close when asked. A noticeable gain plays particles for
	/// 1.5 seconds, then a stinger scaled by the profile's music setting divided by 100. The glow
	/// then rises at 0.5 per second, pausing while any window is open; 0.5 to 1 takes one second.
	/// </summary>
	private IEnumerator regionAppearCoroutine(
			ParticleSystem ps, SpriteRenderer spriteRenderer,
			float alphaFrom, float alphaTo, bool waitForInstructions) {

		if (waitForInstructions) {
			yield return new WaitForSeconds(0.5f);
			while (mCurrentWindow != null) {
				yield return null;
			}
		}

		bool psEffect = (ps != null) && ((alphaTo - alphaFrom) > 0.001f);

		if (psEffect) {
			yield return new WaitForEndOfFrame();
			MusicScript.muffleDown();
			spriteRenderer.material.SetFloat("_GlowPower", alphaFrom);
			ps.Play();
			yield return new WaitForSeconds(1.5f);
			ps.Stop();
			yield return new WaitForSeconds(1.0f);
			
			SoundManager.playSoundCustomVolume("CR_Positive Stinger_02_2", GameScript.ProfileMgr.getInt("music") / 100.0f);
		}

		float progress = alphaFrom;
		bool finished = false;
		while (!finished) {
			if (mCurrentWindow == null) {
				progress += Time.deltaTime * 0.5f;
				if (progress >= alphaTo) {
					progress = alphaTo;
					finished = true;
				}
				spriteRenderer.material.SetFloat("_GlowPower", progress);
			}
			if (!finished) {
				yield return null;
			}
		}

		// Restores the music group that was muffled above.
		if (psEffect) {
			MusicScript.selectGroup("game", string.Empty, false);
		}
	}

	/// <summary>
	/// Fades the rainbow from transparent to opaque over two seconds, pausing while a window is
	/// open.
	/// </summary>
	private IEnumerator rainbowAppearCoroutine() {
		Rainbow.enabled = true;
		Rainbow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		float progress = 0.0f;
		bool finished = false;
		while (!finished) {
			if (mCurrentWindow == null) {
				progress += Time.deltaTime * 0.5f;
				if (progress >= 1.0f) {
					progress = 1.0f;
					finished = true;
				}
				Rainbow.color = new Color(1.0f, 1.0f, 1.0f, progress);
			}
			if (!finished) {
				yield return null;
			}
		}
	}

	private void handleJoystick(Joystick.ButtonState button,
			Vector2 analogStickL, Vector2 analogStickR) {
		// While a window is open, joystick input goes only to it: X closes it and everything else
		// is ignored.
		if (mCurrentWindow != null) {
			if (button.Button == Joystick.ButtonType.X &&
					button.PressState == Joystick.ButtonPressState.JustPressed) {
				mCurrentWindow.hide(false);
			}
			return;
		}
		if (button.Button == Joystick.ButtonType.StickR &&
				(button.PressState == Joystick.ButtonPressState.JustPressed ||
				 button.PressState == Joystick.ButtonPressState.Pressed)) {
			// The first right-stick move starts from the stella nearest the origin.
			if (StickMapStella.SelectedNode == null) {
				StickMapStella.SelectedNode = StickMapStella.getNearest(new Vector2(0, 0));
			}
			StickMap.Node sn = StickMapStella.stickNoNeighbor(analogStickR);
			if (sn != null) {
				StellaSelection.enabled = true;
				GameObject stella = GameObject.Find("stellas")
						.transform.Find(sn.Name).gameObject;
				StellaSelection.transform.position = stella.transform.position;
				showAchievementHintGO(stella);
			}
		} else if (button.Button == Joystick.ButtonType.StickL &&
				(button.PressState == Joystick.ButtonPressState.JustPressed ||
				 button.PressState == Joystick.ButtonPressState.Pressed)) {
			// Left-stick moves go through the level graph. When a node is returned, the matching
			// level becomes the selection. Any stella selection and hint are then cleared.
			StickMap.Node sn = StickMapLevel.stickNoNeighbor(analogStickL);
			if (sn != null) {
				for (int i = 0; i < GameScript.GamePlay.Levels.Length; ++i) {
					if (GameScript.GamePlay.Levels[i].Name == sn.Name) {
						SelectedIndex = i;
						break;
					}
				}
				updateLevels();
				SoundManager.playSound("click");
			}
			StellaSelection.enabled = false;
			hideAchievementHint();
		} else if (button.PressState == Joystick.ButtonPressState.JustPressed) {
			// Play and menu respond to each button's own JoystickButton, and only on the first
			// frame of a press.
			if (button.Button == PlayButton.JoystickButton) {
				handlePlayClick();
				SoundManager.playSound("click");
				StellaSelection.enabled = false;
				hideAchievementHint();
			} else if (button.Button == MenuButton.JoystickButton) {
				handleMenuClick();
				SoundManager.playSound("click");
				StellaSelection.enabled = false;
				hideAchievementHint();
			}
		}
	}

	private GameScript GameScript;
	private MusicScript MusicScript;
	private Collider PlaneCollider;

	private Canvas mCanvas;
	private SimpleButtonScript MenuButton;
	private SimpleButtonScript PlayButton;
	private SimpleButtonScript InstructionsButton;
	private SimpleButtonScript DifficultyButton;

	private KeyValuePair<SpriteRenderer, Animator>[] LevelSprites;
	private SpriteRenderer StellaSelection;

	/// <summary>
	/// Empty means no level has hover focus.
	/// </summary>
	private string FocusedLevel = string.Empty;

	private GameObject mFader;
	private UIFaderScript mFaderScript;

	/// <summary>
	/// Highest unlocked level index, inclusive; levels above it are locked.
	/// </summary>
	private int MaxLevel;
	/// <summary>
	/// Index into GamePlay.Levels of the highlighted level, which Play will start.
	/// </summary>
	private int SelectedIndex;

	private InputHandler InputHandler;
	/// <summary>
	/// Navigation graphs for joystick movement between levels and between stellas. They are filled
	/// by initStickMaps.
	/// </summary>
	private StickMap StickMapLevel = new StickMap();
	private StickMap StickMapStella = new StickMap();

	private SpriteRenderer[] Regions;
	private ParticleSystem[] RegionParticles;
	private SpriteRenderer Rainbow;

	private AchievementHintScript AchievementHintScript;
	private LevelHintScript LevelHintScript;

	/// <summary>
	/// Set in Start to the buttons' scene positions, which are the on-screen ends of the slide
	/// animation.
	/// </summary>
	Vector3 MenuButtonInitPosition = new Vector3(0.0f, 0.0f, 0.0f);
	Vector3 PlayButtonInitPosition = new Vector3(0.0f, 0.0f, 0.0f);
	Vector3 InstructionsButtonInitPosition = new Vector3(0.0f, 0.0f, 0.0f);
	Vector3 DifficultyButtonInitPosition = new Vector3(0.0f, 0.0f, 0.0f);

	/// <summary>
	/// The open modal window, or null. Several coroutines and handlers pause or redirect while it
	/// is set.
	/// </summary>
	UIWindow             mCurrentWindow;
	CameraCtrl           CameraCtrl;
	/// <summary>
	/// The running button slide, or null when idle.
	/// </summary>
	Coroutine            ButtonsCoroutine;
}
