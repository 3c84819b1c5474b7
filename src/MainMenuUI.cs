/*
 * Builds and drives the main menu scene. Start looks up the canvas widgets, hooks their clicks,
 * slides the button groups off screen and, unless a first profile name must be asked for, animates
 * them back in. Each show* method closes any open UIWindow, opens a new one, dims the screen with
 * the fader and records a WindowState. onHide is the shared close callback that acts on that state
 * and restores the menu. Button, logo and fade animations run as coroutines that tween positions
 * or alpha over time. New game either plays an opening dialog before loading the intro scene or
 * goes straight to the map.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class MainMenuUI : MonoBehaviour
{
  /// <summary>
  /// Which window is open; onHide and handleJoystick branch on it, and None means the bare menu
  /// accepts joystick shortcuts.
  /// </summary>
  public enum WindowState { None, SelectLanguage, AlertQuit, Profiles, NameRequest, Options, MoreGames, Difficulty, RichDifficulty };
  
  
  //
  // Private members:
  //

  private GameScript GameScript;

  public MusicScript MusicScript;
  private Canvas mCanvas;
  private GameObject mFader;
  private UIFaderScript mFaderScript;
  /// <summary>
  /// Set by every show* method and reset to None in onHide, after onHide has read it to choose its
  /// actions.
  /// </summary>
  private WindowState mState;

  private CameraCtrl CameraCtrl;


  private Image Buttons;
  private Button LanguageButton;
  private SimpleButtonScript NewGameButton;

  private SimpleButtonScript SelectProfileButton;
  private Button ProfileTitleButton;
  private Text ProfileTitleText;

  private SimpleButtonScript MoreGamesButton;

  private SimpleButtonScript OptionsButton;

  private GameObject QuitBk;
  /// <summary>
  /// Applied fully while hidden and scaled down to zero by buttonsShowCoroutine, so the quit panel
  /// slides in diagonally by up to 180 units on each axis.
  /// </summary>
  public static readonly Vector3 QuitBkHideShift = new Vector3(180, 180, 0);
  private SimpleButtonScript QuitButton;

  private GameObject Logo;

  private Animator DialogAnimator;
  private Text DialogText;

  private ClickToContinueScript ClickToContinue;

  /// <summary>
  /// The one window currently open, or null. Each show* method hides the previous window before
  /// replacing it, and onHide clears the field only after reading it.
  /// </summary>
  private UIWindow mCurrentWindow;

  /// <summary>
  /// Joystick sequence state: whether Left was the last matching press, and how many alternating
  /// Left/Right presses have come in a row.
  /// </summary>
  bool CheatLeftPressed = false;
  int CheatLeftRightCounter = 0;

  private InputHandler InputHandler;


  //
  // Private methods:
  //

  void Start()
  {
    // Every Find below uses a fixed child name under the canvas. Most results are used without a
    // null check, so a renamed widget throws here.
    var canvas = GameObject.Find("Canvas");
    mCanvas = canvas.GetComponent<Canvas>();
    GameObject faderPrefab = (GameObject)Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject));
    mFader = Instantiate(faderPrefab);
    mFader.transform.SetParent(mCanvas.transform, false);
    mFader.name = "ui_fader";
    mFaderScript = mFader.GetComponent<UIFaderScript>();
    // The fader is created from a prefab at runtime and parented to the canvas without keeping
    // world position (false), so it lays out as a canvas child.
    mFaderScript.Speed = 1.0f;

    var cameraObj = GameObject.Find("camera");
    Camera camera = cameraObj.GetComponent<Camera>();
    CameraCtrl = new CameraCtrl(camera);

    InputHandler = new InputHandler();

    // Game
    var gameObj = GameObject.Find("game");
    GameScript = gameObj.GetComponent<GameScript>();

    // Game title
    var title1Trans = mCanvas.transform.Find("game_title1");
    if(title1Trans != null)
      title1Trans.GetComponent<Text>().text = GameScript.Localization.getString("gametitle1");
    var title2Trans = mCanvas.transform.Find("game_title2");
    if(title2Trans != null)
      mCanvas.transform.Find("game_title2").GetComponent<Text>().text = GameScript.Localization.getString("gametitle2");

    // Buttons
    Buttons = mCanvas.transform.Find("buttons").GetComponent<Image>();
    // The rest positions must be read before the hide shifts are added below, because every slide
    // animation is measured from these stored values.
    ButtonsInitPosition = Buttons.transform.position;

    NewGameButton = Buttons.transform.Find("newgame_button").GetComponent<SimpleButtonScript>();
    NewGameButton.addListener(handleNewGameClick);
    updateNewGameButtonText();

    LanguageButton = mCanvas.transform.Find("language_button").GetComponent<Button>();
    // With a single language the button is destroyed and the field is set to null. Every later use
    // of LanguageButton checks for null for this reason.
    if (GameScript.BuildSettings.Languages.Length > 1)
    {
        LanguageButton.onClick.AddListener(handleLanguageClick);
    }
    else
    {
        // Single language
        Destroy(LanguageButton.gameObject);
        LanguageButton = null;
    }

    if (GameScript.Localization.CurrentLanguage != string.Empty && LanguageButton != null)
    {
        // The flag sprite path is built from the language code. If no sprite exists for it, the
        // button keeps its default image.
        Sprite flagSprite = Resources.Load("gfx/ui/flag_" + GameScript.Localization.CurrentLanguage, typeof(Sprite)) as Sprite;
        if (flagSprite != null)
            LanguageButton.GetComponent<Image>().sprite = flagSprite;
    }

    SelectProfileButton = Buttons.transform.Find("profile_button").GetComponent<SimpleButtonScript>();
    // The profile button is hidden when user selection is unavailable or a joystick is in use. In
    // joystick mode the profile title button opens the name request instead (see
    // handleSelectProfileClick).
    if (!FileSystem.Impl.UserSelectionAvailable || Joystick.Impl.Enabled)
    {
        SelectProfileButton.setVisible(false);
    }
    else
    {
        SelectProfileButton.setText(GameScript.Localization.getString("main_menu.select_profile"));
        SelectProfileButton.addListener(handleSelectProfileClick);
    }

    ProfileTitleButton = mCanvas.transform.Find("profile_title_button").GetComponent<Button>();
    ProfileTitleButtonInitPosition = ProfileTitleButton.transform.position;
    ProfileTitleText = ProfileTitleButton.transform.Find("text").GetComponent<Text>();
    if (!FileSystem.Impl.UserSelectionAvailable)
    {
        ProfileTitleButton.enabled = false;
    }
    else
    {
        ProfileTitleButton.onClick.AddListener(handleSelectProfileClick);
    }

    OptionsButton = Buttons.transform.Find("options_button").GetComponent<SimpleButtonScript>();
    OptionsButton.addListener(handleOptionsClick);

    // Quit bk
    QuitBk = mCanvas.transform.Find("quitbk").gameObject;
    QuitBkInitPosition = QuitBk.transform.position;
    QuitButton = QuitBk.transform.Find("quit_button").GetComponent<SimpleButtonScript>();
    // With a joystick there is no quit button; the joystick handler offers no quit shortcut
    // either.
    if (!Joystick.Impl.Enabled)
        QuitButton.addListener(handleQuitClick);
    else
        QuitButton.setVisible(false);

    // Logo
    Logo = mCanvas.transform.Find("logo").gameObject;
    LogoInitPosition = Logo.transform.position;

    // Dialogue
    var dialogueObj = mCanvas.transform.Find("dialog").Find("obj");
    DialogAnimator = dialogueObj.GetComponent<Animator>();

    // Dialogue text
    DialogText = mCanvas.transform.Find("dialog_text").GetComponent<Text>();
    DialogText.text = GameScript.Localization.getString("helloline");
    // The dialog line is set now but stays hidden until newGameCoroutine enables it.
    DialogText.enabled = false; // shown afterwards

    // Click to continue
    ClickToContinue = mCanvas.transform.Find("click_to_continue").GetComponent<ClickToContinueScript>();

    // More games
    var moreGamesTrans = mCanvas.transform.Find("moregames_button");
    if (moreGamesTrans != null)
    {
        MoreGamesButton = moreGamesTrans.GetComponent<SimpleButtonScript>();
        MoreGamesButtonInitPosition = MoreGamesButton.transform.position;
        // The more games button starts 400 units to the left and is slid in together with the
        // other buttons.
        MoreGamesButton.transform.position = MoreGamesButtonInitPosition + MoreGamesButtonHideShift;
        MoreGamesButton.addListener(handleMoreGamesClick);
        MoreGamesButton.setText(GameScript.Localization.getString("main_menu.moregames"));
    }

    // Hide buttons
    Buttons.transform.position = ButtonsInitPosition + ButtonsHideShift;
    QuitBk.transform.position = QuitBkInitPosition + QuitBkHideShift;
    ProfileTitleButton.transform.position = ProfileTitleButtonInitPosition + ProfileTitleButtonHideShift;

    bool showButtonsTmp = true;
    // First run with no profiles. Without user selection a profile is created silently from the
    // system nickname, or "Unknown User" if that is empty. Otherwise the name window opens after
    // 0.1 s and the buttons stay hidden until it closes, when onHide calls buttonsShow(true).
    if (GameScript.ProfileMgr.getProfileCount() == 0)
    {
      if (!FileSystem.Impl.UserSelectionAvailable)
      {
          string nickname = FileSystem.Impl.getNickname();
          if (string.IsNullOrEmpty(nickname))
          {
              nickname = "Unknown User";
          }
          GameScript.ProfileMgr.createProfile(nickname);
      }
      else
      {
          // Invoke finds the method by its string name, so renaming showNameRequestWindow breaks
          // this call without a compile error.
          Invoke("showNameRequestWindow", 0.1f);
          showButtonsTmp = false;
      }
    }

    if(showButtonsTmp)
      buttonsShow(true);

    updateProfileTitle();

    MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
    MusicScript.selectGroup("menu");

    CursorScript.checkCursorVisible(GameScript);

      // While the promo service is not ready the button is hidden. onPromoLoaded fades it in once
      // loading completes.
      if (MoreGamesButton != null && PromoServiceScript.Instance != null &&
              !PromoServiceScript.Instance.IsReady)
      {
          MoreGamesButton.setVisible(false);
          PromoServiceScript.Instance.start(GameScript,
                  "http://promo.studio.example/promo2.xml",
                  onPromoLoaded);
      }

      if (Joystick.Impl.Enabled)
      {
          Joystick.Impl.EventFunc += handleJoystick;
          // The profile button is hidden in joystick mode, so New Game moves to the midpoint of
          // the two y values. For example, y 300 and 200 give 250. The two-argument Vector3 sets z
          // to 0.
          NewGameButton.transform.position = new Vector3(
                  NewGameButton.transform.position.x,
                  (NewGameButton.transform.position.y +
                  SelectProfileButton.transform.position.y) / 2.0f);
          if (LanguageButton != null)
          {
              // The language button is moved level with the options button in joystick mode,
              // keeping its own x and z.
              LanguageButton.transform.position = new Vector3(
                      LanguageButton.transform.position.x,
                      OptionsButton.transform.position.y,
                      LanguageButton.transform.position.z);
          }
      }
      else
      {
          if (LanguageButton != null)
              LanguageButton.transform.Find("joystick_hint").GetComponent<Image>().enabled = false;
      }

      if (PlatformHelper.isMobile() && !FileSystem.Impl.UserSelectionAvailable)
      {
          // On mobile without user selection, the game starts by itself 2 seconds after the menu
          // appears.
          Invoke("handleNewGameClick", 2f);
      }
  }
	

  void Update()
  {
  }


  void LateUpdate()
  {
      // Runs in LateUpdate, so input is polled after all Update calls of this frame.
      InputHandler.update(processInputState);
  }


  void OnDestroy()
  {
      // Unsubscribes the same handler added in Start, so the static joystick event does not call a
      // destroyed menu.
      if (Joystick.Impl.Enabled)
          Joystick.Impl.EventFunc -= handleJoystick;
  }

  private void processInputState(
          InputHandler.InputState state,
          InputHandler.InputState lastState)
  {
  }

  public WindowState State
  {
    get
    {
      return mState;
    }
    set
    {
      mState = value;
    }
  }

  public void newGame()
  {
    // The logo slide and the scene transition run as two independent coroutines at the same time.
    stuffHide();
    StartCoroutine(newGameCoroutine());
  }

  public void showLanguageWindow()
  {
    // true passes handleFaderClicked, so clicking the dimmed background closes the topmost window.
    showFader(true);

    if(mCurrentWindow != null)
      mCurrentWindow.hide();

    LanguageWindow window = new LanguageWindow();
    window.show();
    // The close callback is attached after show(), so it only catches hides that happen after this
    // line.
    window.OnHide += onHide;

    mCurrentWindow = window;

    // This pattern repeats in every show* method below: close the old window, open the new one,
    // slide the buttons out, record the state.
    buttonsShow(false);

    State = WindowState.SelectLanguage;
  }

  public void showAlertQuit()
  {
      showFader(true);

      if (mCurrentWindow != null)
          mCurrentWindow.hide();

      AlertQuitWindow window = new AlertQuitWindow();
      window.show();
      window.OnHide += onHide;

      mCurrentWindow = window;

      buttonsShow(false);

      State = WindowState.AlertQuit;
  }

  public void showDifficulty()
  {
      showFader(true);

      if (mCurrentWindow != null)
          mCurrentWindow.hide();

      DifficultyWindow window = new DifficultyWindow();
      window.show();
      window.OnHide += onHide;

      mCurrentWindow = window;

      buttonsShow(false);

      State = WindowState.Difficulty;
  }

  public void showRichDifficulty()
  {
      showFader(true);

      if (mCurrentWindow != null)
          mCurrentWindow.hide();

      RichDifficultyWindow window = new RichDifficultyWindow();
      window.show();
      window.OnHide += onHide;

      mCurrentWindow = window;

      buttonsShow(false);

      State = WindowState.RichDifficulty;
  }

  public void showMoreGames()
  {
      showFader(true);

      if (mCurrentWindow != null)
          mCurrentWindow.hide();

      MoreGamesWindow window = new MoreGamesWindow();
      window.show();
      window.OnHide += onHide;

      mCurrentWindow = window;

      buttonsShow(false);

      State = WindowState.MoreGames;
  }

  public void showOptions()
  {
      showFader(true);

      if (mCurrentWindow != null)
          mCurrentWindow.hide();

      // Desktop gets the full options dialog; other device types only get sound options.
      OptionsWindow.DialogMode mode = (PlatformHelper.DeviceType == DeviceType.Desktop ?
              OptionsWindow.DialogMode.CommonOptions : OptionsWindow.DialogMode.SoundOptions);
      OptionsWindow window = new OptionsWindow(false, false, mode);
      window.show();
      window.OnHide += onHide;

      mCurrentWindow = window;

      buttonsShow(false);

      State = WindowState.Options;
  }

    public void showProfileSelectWindow()
    {
        showFader(true);

        if (mCurrentWindow != null)
            mCurrentWindow.hide();

        ProfileSelectWindow window = new ProfileSelectWindow();
        window.show();
        window.OnHide += onHide;

        mCurrentWindow = window;

        buttonsShow(false);

        State = WindowState.Profiles;
    }

    public void showNameRequestWindow()
    {
        // false means clicking the fader does nothing, so the name window can only be closed from
        // inside it.
        showFader(false);

        if (mCurrentWindow != null)
            mCurrentWindow.hide();

        // An empty current profile name means no profile exists yet, so a free default name is
        // offered.
        string currentName = string.IsNullOrEmpty(GameScript.ProfileMgr.CurrentProfileName) ?
                GameScript.ProfileMgr.getFreePlayerName() :
                GameScript.ProfileMgr.CurrentProfileName;

        // Unlike the other windows, this one does not call buttonsShow(false). From Start the
        // buttons are already hidden; opened from the joystick menu, they stay in place.
        NameRequestWindow window = new NameRequestWindow(currentName, Joystick.Impl.Enabled);
        window.show();
        window.OnHide += onHide;

        mCurrentWindow = window;

        State = WindowState.NameRequest;
    }

    public void updateProfileTitle()
    {
        if (ProfileTitleText != null)
        {
            ProfileTitleText.text = GameScript.ProfileMgr.CurrentProfileName;
        }
    }

    public void updateNewGameButtonText()
    {
        NewGameButton.setText(GameScript.Localization.getString(GameScript.IsStarted ? "main_menu.continue" : "main_menu.new_game"));
    }

    void onHide(bool successfully)
    {
        // The state is read before it is reset below. The cast needs mCurrentWindow to still be
        // the name window, so the field may only be cleared afterwards.
        if (State == WindowState.NameRequest)
        {
            string name = (mCurrentWindow as NameRequestWindow).NameText;
            // With no profile a new one is created from the entered name; otherwise the selected
            // profile is renamed and saved explicitly.
            if (string.IsNullOrEmpty(GameScript.ProfileMgr.CurrentProfileName))
                GameScript.ProfileMgr.createProfile(name);
            else
            {
                GameScript.ProfileMgr.renameSelectedProfile(name);
                GameScript.ProfileMgr.save();
            }
            updateProfileTitle();
        }
        else if (State == WindowState.Profiles)
        {
            updateProfileTitle();
        }

        hideFader();

        mCurrentWindow = null;

        // After a successful close of the rich difficulty window the buttons stay hidden. In every
        // other case, including a cancelled rich difficulty, they slide back in.
        if (!(State == WindowState.RichDifficulty && successfully))
            buttonsShow(true);

        State = WindowState.None;


        // Refreshed on every close, because a window may have changed whether a game is in
        // progress.
        updateNewGameButtonText();
    }


  void showFader(bool doHandleClick)
  {
    UIFaderScript.FuncFaderClicked faderFunc = null;
    if(doHandleClick)
      faderFunc = handleFaderClicked;
    mFaderScript.startShowing(faderFunc, 0f, 0.5f, 4.0f);
  }

  void hideFader()
  {
    mFaderScript.startHiding();
  }

  void handleFaderClicked()
  {
    UIWindow window = mCurrentWindow;
    // Windows can stack through Overlap. The loop follows the chain to the last one, so only the
    // topmost window is hidden.
    while (window != null && window.Overlap != null)
        window = window.Overlap;
    if (window != null)
        window.hide();
  }

  void handleLanguageClick()
  {
    showLanguageWindow();
  }

  void handleNewGameClick()
  {
      // A first run (no joystick, no game started, no "completed" flag on the profile) goes
      // through the rich difficulty window. Everything else starts or continues at once.
      if (!Joystick.Impl.Enabled && !GameScript.IsStarted && !GameScript.ProfileMgr.getBool("completed"))
        showRichDifficulty();
      else
        newGame();
  }

  void handleSelectProfileClick()
  {
      // Without a joystick the full profile list opens; with one, only renaming the current
      // profile is offered.
      if (!Joystick.Impl.Enabled)
      {
          showProfileSelectWindow();
      }
      else
      {
          showNameRequestWindow();
      }
  }

  void handleOptionsClick()
  {
    showOptions();
  }

  void handleQuitClick()
  {
      showAlertQuit();
  }

  void handleMoreGamesClick()
  {
      showMoreGames();
  }

  void onPromoLoaded()
  {
      StartCoroutine(showMoreGamesButtonCoroutine());
  }

  IEnumerator showMoreGamesButtonCoroutine()
  {
      // If no game is in progress, the button waits 5 seconds before appearing.
      if (!GameScript.IsStarted)
      {
          yield return new WaitForSeconds(5);
      }
  
      MoreGamesButton.setVisible(true);
      // Alpha rises by half the frame time each frame, so the fade-in takes about 2 seconds. At 60
      // fps that is about 0.0083 per frame, or roughly 120 frames.
      MoreGamesButton.setAplha(0f);

      yield return new WaitForEndOfFrame();

      // The first branch runs on a fresh game without the "completed" flag: opening dialog, then
      // the intro scene. The other branch goes straight to the map.
      bool finished = false;
      float alpha = 0f;
      while (finished == false)
      {
          alpha += Time.deltaTime * 0.5f;
          if (alpha >= 1.0f)
          {
              alpha = 1.0f;
              finished = true;
          }

          MoreGamesButton.setAplha(alpha);

          yield return null;
      }
  }

  IEnumerator newGameCoroutine()
  {
    if (!GameScript.IsStarted && !GameScript.ProfileMgr.getBool("completed"))
    {
      yield return new WaitForSeconds(0.25f);

      SoundManager.playSound("dialog_child");
      DialogAnimator.SetTrigger("show");

      yield return new WaitForSeconds(0.75f);

      DialogText.enabled = true;
      ClickToContinue.show(true);

      yield return new WaitForSeconds(0.5f);

      // Waits for any input at all, which is the "click to continue" step.
      while(InputHandler.State == InputHandler.InputState.Idle)
        yield return null;

      ClickToContinue.show(false);

      MusicScript.muffleDown();

      // The fade starts from the fader's current alpha so there is no visible jump, and the scene
      // loads after the 1 second wait.
      mFaderScript.startShowing(null, mFaderScript.Alpha, 1.0f, 1.0f);

      yield return new WaitForSeconds(1.0f);

      SceneManager.LoadScene("intro");
    }
    else
    {
      buttonsShow(false);

      MusicScript.muffleDown();

      yield return new WaitForSeconds(0.25f);

      mFaderScript.startShowing(null, mFaderScript.Alpha, 1.0f, 4.0f);

      yield return new WaitForSeconds(0.25f);

      SceneManager.LoadScene("map");
    }
  }

  IEnumerator continueGameCoroutine()
  {
    mFaderScript.startShowing(null, 0f, 1f, 1f);

    yield return new WaitForSeconds(1f);

    SceneManager.LoadScene("mahjong");
  }

  void buttonsShow(bool show)
  {
    // Only one slide animation may run. The old one is stopped before the new one starts, so two
    // coroutines never write positions in the same frame. The new run starts from its own end pose
    // rather than from where the stopped one left off.
    if (ButtonsCoroutine != null)
      StopCoroutine(ButtonsCoroutine);
    ButtonsCoroutine = StartCoroutine(buttonsShowCoroutine(show));
  }

  /// <summary>
  /// Handle of the running slide animation, or null when idle; buttonsShowCoroutine clears it on
  /// finish.
  /// </summary>
  Coroutine ButtonsCoroutine = null;
  Vector3 ButtonsInitPosition = new Vector3(0f, 0f, 0f);
  /// <summary>
  /// Hide offsets added to the stored rest positions: buttons move down 250, profile title left
  /// 800, more games left 400, logo up 480.
  /// </summary>
  Vector3 ButtonsHideShift = new Vector3(0, -250f, 0);
  Vector3 ProfileTitleButtonInitPosition = new Vector3(0f, 0f, 0f);
  Vector3 ProfileTitleButtonHideShift = new Vector3(-800f, 0, 0);
  Vector3 MoreGamesButtonInitPosition = new Vector3(0f, 0f, 0f);
  Vector3 MoreGamesButtonHideShift = new Vector3(-400, 0, 0);

  Vector3 QuitBkInitPosition = new Vector3(0f, 0f, 0f);
  private Vector3 LogoInitPosition = new Vector3(0f, 0f, 0f);
  private Vector3 LogoHideShift = new Vector3(0, 480f, 0);

  IEnumerator buttonsShowCoroutine(bool show)
  {
      if (show)
      {
          // The "show" animator triggers fire at the start of the slide-in.
          NewGameButton.Animator.SetTrigger("show");
          SelectProfileButton.Animator.SetTrigger("show");
          OptionsButton.Animator.SetTrigger("show");
          QuitButton.Animator.SetTrigger("show");
      }
      else
      {
          // The language button is disabled at once when hiding, and re-enabled only after a full
          // slide-in, so it cannot be clicked mid-animation.
          if (LanguageButton != null)
          {
              LanguageButton.enabled = false;
              LanguageButton.GetComponent<Image>().enabled = false;
          }
      }

      bool finished = false;
      float progress = 0f;
      while (!finished)
      {
          // Progress grows by three times the frame time, so a slide takes about a third of a
          // second. At 60 fps that is 0.05 per frame over about 20 frames.
          progress += Time.deltaTime * 3f;
          if (progress >= 1.0f)
          {
              progress = 1.0f;
              finished = true;
          }

          // hideAmount is 1 for fully hidden and 0 for at rest. For example, when showing at
          // progress 0.25, hideAmount is 0.75 and the buttons sit 187.5 units below their rest
          // position.
          float hideAmount = show ? (1f - progress) : progress;

          Buttons.transform.position = ButtonsInitPosition + ButtonsHideShift * hideAmount;
          ProfileTitleButton.transform.position = ProfileTitleButtonInitPosition + ProfileTitleButtonHideShift * hideAmount;
          QuitBk.transform.position = QuitBkInitPosition + QuitBkHideShift * hideAmount;
          if (MoreGamesButton != null)
              MoreGamesButton.transform.position = MoreGamesButtonInitPosition + MoreGamesButtonHideShift * hideAmount;

          yield return null;
      }

      if (show)
      {
          if (LanguageButton != null)
          {
              LanguageButton.enabled = true;
              LanguageButton.GetComponent<Image>().enabled = true;
          }
      }

      // Clears the handle so the next buttonsShow call does not stop a coroutine that has already
      // finished.
      ButtonsCoroutine = null;
  }

  void stuffHide()
  {
    StartCoroutine(stuffHideCoroutine());
  }

  IEnumerator stuffHideCoroutine()
  {
      bool finished = false;
      float progress = 0f;

      Animator logoAnimator = Logo.GetComponent<Animator>();
      if (logoAnimator != null)
      {
          // The logo's Animator is removed, presumably so it stops driving the logo's transform
          // and the position set below takes effect.
          Destroy(logoAnimator);
      }
      if (LanguageButton != null)
      {
          LanguageButton.enabled = false;
          LanguageButton.GetComponent<Image>().enabled = false;
      }

      while (!finished)
      {
          // At four times the frame time the logo leaves in about 0.25 s, moving up to 480 units.
          // There is no reverse animation, since this only runs when leaving the menu.
          progress += Time.deltaTime * 4f;
          if (progress >= 1.0f)
          {
              progress = 1.0f;
              finished = true;
          }

          Logo.transform.position = LogoInitPosition + LogoHideShift * progress;

          yield return null;
      }
  }

    void handleJoystick(Joystick.ButtonState button, Vector2 analogStickL, Vector2 analogStickR)
    {
        if (button.PressState == Joystick.ButtonPressState.JustPressed)
        {
            // A sequence of alternating Left and Right presses, starting with Left, advances the
            // counter. Any other just-pressed button resets it to 0. The expected direction is not
            // reset, so the next press must continue the alternation.
            if ((button.Button == Joystick.ButtonType.Left && !CheatLeftPressed) ||
                    (button.Button == Joystick.ButtonType.Right && CheatLeftPressed))
            {
                if (GameScript.ProfileMgr.CurrentProfileName != "IWANTTOCHEAT")
                {
                    CheatLeftPressed = !CheatLeftPressed;
                    // Ten matching presses (five Left/Right pairs) rename the selected profile to
                    // the fixed name and save it. Once the profile has that name, further matching
                    // presses only reset the counter.
                    if (++CheatLeftRightCounter >= 10)
                    {
                        GameScript.ProfileMgr.renameSelectedProfile("IWANTTOCHEAT");
                        GameScript.ProfileMgr.save();
                        updateProfileTitle();
                    }
                }
                else
                {
                    CheatLeftRightCounter = 0;
                }
            }
            else
            {
                CheatLeftRightCounter = 0;
            }
        }

        // With no window open, A starts or continues, X opens options and Y opens the language
        // window. Every just-pressed button also passes through the sequence check above first.
        if (State == WindowState.None && button.PressState == Joystick.ButtonPressState.JustPressed)
        {
            if (button.Button == Joystick.ButtonType.A)
            {
                handleNewGameClick();
            }
            else if (button.Button == Joystick.ButtonType.X)
            {
                handleOptionsClick();
            }
            else if (button.Button == Joystick.ButtonType.Y)
            {
                handleLanguageClick();
            }
        }
        else
        {
            if (mCurrentWindow != null)
            {
                if (button.PressState == Joystick.ButtonPressState.JustPressed)
                {
                    // While naming a profile, the window's own done button finishes editing. X is
                    // excluded there, and in every other window X closes it, which leads to
                    // onHide.
                    if (State == WindowState.NameRequest && button.Button ==
                            (mCurrentWindow as NameRequestWindow).JoystickDoneButton)
                    {
                        (mCurrentWindow as NameRequestWindow).tryEndEdit();
                    }
                    else if (button.Button == Joystick.ButtonType.X && State !=
                            WindowState.NameRequest)
                    {
                        mCurrentWindow.hide();
                    }
                }
            }
        }
    }
}
