/*
 * Runs the in-game interface of a Mahjong scene that can switch into an Ispy mode. It draws the
 * HUD buttons and the star rows, and it opens and closes the modal windows behind a clickable
 * fader. Start resolves every scene object and records where each HUD element rests on screen.
 * buttonsShow then slides those elements in from, or out to, offsets around those spots, one
 * coroutine at a time. Each window reports back through onHide, which reads the WindowState set
 * when the window opened to decide whether to skip, re-show the buttons and unpause the hint and
 * skip timers. Joystick presses are routed either to the open window or to the HUD button mapped
 * to that joystick button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using ButtonType = Joystick.ButtonType;
using ButtonPressState = Joystick.ButtonPressState;
using ButtonState = Joystick.ButtonState;
using EventCallback = Joystick.EventCallback;
using AppearLerp = proc.AppearLerp;

public class MahjongUI : MonoBehaviour
{
    /// <summary>
    /// Base timer values for the progress buttons. In hard mode the properties below take the hard
    /// value and then double it again, so a hard hint timer is 60 * 2 = 120 and a hard skip timer
    /// is 240 * 2 = 480.
    /// </summary>
    private const int HINT_DURATION_EASY = 30;
    private const int HINT_DURATION_HARD = 60;
    private const int HINT_INCREASE_EASY = 10;
    private const int HINT_INCREASE_HARD = 20;
    private const int SKIP_MAHJONG_DURATION_EASY = 120;
    private const int SKIP_MAHJONG_DURATION_HARD = 240;
    private const int SKIP_ISPY_DURATION_EASY = 120;
    private const int SKIP_ISPY_DURATION_HARD = 240;

    /// <summary>
    /// Scene references and the current modal window. All of them are filled in Start or when a
    /// window opens.
    /// </summary>
    private UIAffector UIAffector;
    private Canvas mCanvas;
    private GameObject mFader;
    private UIFaderScript mFaderScript;
    private UIWindow mCurrentWindow;

    public enum WindowState {None, Options, Instructions, LevelComplete, MahjongComplete, Skip};
    /// <summary>
    /// Records which kind of window is open. onHide, handleFaderClicked and handleJoystick all
    /// branch on it, so every show method sets it after swapping the window.
    /// </summary>
    private WindowState mState = WindowState.None;

    public MahjongScript MahjongScript;

    private GameObject TopStarsObject;
    private Text TopStarsText;
    private Image[] TopStars;
    private Image[] TopStarShadows;
    /// <summary>
    /// Resting on-screen position of the element, read in Start. The zero initializer is
    /// overwritten there, and buttonsShowCoroutine lerps between this position and a shifted hidden
    /// position.
    /// </summary>
    private Vector3 TopStarsObjectInitPosition = new Vector3(0f, 0f, 0f);

    private GameObject YourStarsObject;
    private Text YourStarsText;
    private Image[] YourStars;
    private Image[] YourStarShadows;
    private Vector3 YourStarsObjectInitPosition = new Vector3(0f, 0f, 0f);

    private Text InfoText;

    private SimpleButtonScript MenuButton;
    private SimpleButtonScript ShuffleButton;
    private ProgressButtonScript HintButton;
    private ProgressButtonScript SkipButton;

    public ClickToContinueScript ClickToContinue;

    private Vector3 MenuButtonInitPosition = new Vector3(0f, 0f, 0f);
    private Vector3 ShuffleButtonInitPosition = new Vector3(0f, 0f, 0f);
    private Vector3 HintButtonInitPosition = new Vector3(0f, 0f, 0f);
    private Vector3 SkipButtonInitPosition = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Counts the hints used since the last resetHintDuration. Each use lengthens the next hint
    /// wait by HintIncrease.
    /// </summary>
    private int HintCounter;

    /// <summary>
    /// Holds the slide animation that is running, so buttonsShow can stop it before starting
    /// another and two runs never move the same elements.
    /// </summary>
    private Coroutine ButtonsCoroutine;

    /// <summary>
    /// Sets how long the hint button takes to refill. Cheater mode starts from 5, hard mode from 60
    /// and easy mode from 30, and hard mode then doubles that. So easy gives 30, hard gives 120 and
    /// cheater in hard mode gives 10.
    /// </summary>
    public int HintDuration
    {
        get
        {
            int duration = MahjongScript.GameScript.Cheater
                ? 5
                : (MahjongScript.GameScript.HardMode ? HINT_DURATION_HARD : HINT_DURATION_EASY);
            if (MahjongScript.GameScript.HardMode)
            {
                duration *= 2;
            }
            return duration;
        }
    }

    /// <summary>
    /// Sets the extra hint wait added per hint already used: 10 in easy, 20 * 2 = 40 in hard, and 0
    /// for a cheater, so a cheater's wait never grows.
    /// </summary>
    public int HintIncrease
    {
        get
        {
            int increase = MahjongScript.GameScript.Cheater
                ? 0
                : (MahjongScript.GameScript.HardMode ? HINT_INCREASE_HARD : HINT_INCREASE_EASY);
            if (MahjongScript.GameScript.HardMode)
            {
                increase *= 2;
            }
            return increase;
        }
    }

    /// <summary>
    /// Sets the skip timer for Mahjong layouts: 120 in easy, 480 in hard, and 5 (10 in hard mode)
    /// for a cheater.
    /// </summary>
    public int SkipMahjongDuration
    {
        get
        {
            int duration = MahjongScript.GameScript.Cheater
                ? 5
                : (MahjongScript.GameScript.HardMode
                    ? SKIP_MAHJONG_DURATION_HARD
                    : SKIP_MAHJONG_DURATION_EASY);
            if (MahjongScript.GameScript.HardMode)
            {
                duration *= 2;
            }
            return duration;
        }
    }

    /// <summary>
    /// Sets the skip timer for Ispy. It uses the same rule as SkipMahjongDuration with its own
    /// constants.
    /// </summary>
    public int SkipIspyDuration
    {
        get
        {
            int duration = MahjongScript.GameScript.Cheater
                ? 5
                : (MahjongScript.GameScript.HardMode
                    ? SKIP_ISPY_DURATION_HARD
                    : SKIP_ISPY_DURATION_EASY);
            if (MahjongScript.GameScript.HardMode)
            {
                duration *= 2;
            }
            return duration;
        }
    }

    /// <summary>
    /// Moves the fader to the last sibling of its parent so it draws above the other canvas
    /// children. Each show method calls this before adding its window.
    /// </summary>
    public void bringFaderToFront()
    {
        if (mFaderScript != null)
        {
            mFaderScript.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Fades to full opacity, starting from the fader's current effective alpha (Alpha * MaxAlpha)
    /// so an already darkened screen does not flash. It passes no callback, where showFader passes
    /// handleFaderClicked.
    /// </summary>
    public void fadeIn(float speed)
    {
        bringFaderToFront();
        if (mFaderScript != null)
        {
            mFaderScript.startShowing(null, mFaderScript.Alpha * mFaderScript.MaxAlpha, 1f, speed);
        }
    }

    /// <summary>
    /// Dims the screen to 0.25 when light is true (level complete) or to 0.5 otherwise, at speed 4.
    /// handleFaderClicked is passed along so a click on the dimmed area can close the top window.
    /// </summary>
    private void showFader(bool light)
    {
        bringFaderToFront();
        if (mFaderScript != null)
        {
            mFaderScript.startShowing(handleFaderClicked, 0, light ? 0.25f : 0.5f, 4f);
        }
    }

    private void hideFader()
    {
        if (mFaderScript != null)
        {
            mFaderScript.startHiding();
        }
    }

    /// <summary>
    /// Replaces any open window with the level-complete dialog, hides the HUD and marks the state.
    /// In this state handleFaderClicked ignores clicks, so only the window itself or the A button
    /// closes it.
    /// </summary>
    public void showLevelComplete()
    {
        showFader(true);
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        LevelCompleteWindow window = new LevelCompleteWindow();
        window.Caption = MahjongScript.GameScript.Localization.getString("levelcomplete");
        window.TextData = MahjongScript.GameScript.Localization.getString("pressok");
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        buttonsShow(false);
        State = WindowState.LevelComplete;
    }

    /// <summary>
    /// Unlike the other dialogs this opens no fader, and onHide leaves the fader alone for this
    /// state. BestResult is never below this run: with a stored best of 2 and a result of 3, the
    /// window shows 3.
    /// </summary>
    public void showMahjongComplete(int result, int bestResult)
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        MahjongCompleteWindow window = new MahjongCompleteWindow();
        window.Result = result;
        window.BestResult = Mathf.Max(bestResult, result);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        buttonsShow(false);
        State = WindowState.MahjongComplete;
    }

    /// <summary>
    /// Opens the instructions dialog for a localization key. The HUD stays visible and only the two
    /// timers are paused; onHide unpauses them and leaves the buttons as they are.
    /// </summary>
    private void showInstructions(string key)
    {
        showFader(false);
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        InstructionsWindow window = new InstructionsWindow();
        window.Caption = MahjongScript.GameScript.Localization.getString("instructions");
        window.TextData = MahjongScript.GameScript.Localization.getString(key);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Instructions;
        HintButton.Paused = true;
        SkipButton.Paused = true;
    }

    /// <summary>
    /// Asks for confirmation before skipping. The answer comes back as the successfully flag in
    /// onHide, which performs the skip only when it is true.
    /// </summary>
    public void showAlertSkip()
    {
        showFader(false);
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        AlertSkipWindow window = new AlertSkipWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        buttonsShow(false);
        State = WindowState.Skip;
        HintButton.Paused = true;
    }

    /// <summary>
    /// Builds the key from the Ispy script's current GameMode, for example "instructions." followed
    /// by the mode string, and then pauses both timers.
    /// </summary>
    public void showIspyInstructions(Layout.IspyMode ispyMode)
    {
        string splitKey = "instructions." + Layout.mode2str(MahjongScript.IspyScript.GameMode);
        showInstructions(splitKey);
        HintButton.Paused = true;
        SkipButton.Paused = true;
    }

    public void showMahjongInstructions()
    {
        showInstructions("instructions.mahjong");
        HintButton.Paused = true;
        SkipButton.Paused = true;
    }

    /// <summary>
    /// Desktop gets the full options set and other devices only the sound options. The second
    /// constructor argument tells the window whether the game is in Mahjong state. The HUD slides
    /// out and both timers pause until onHide.
    /// </summary>
    public void showOptions()
    {
        showFader(false);
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        OptionsWindow.DialogMode mode = (PlatformHelper.DeviceType == DeviceType.Desktop)
            ? OptionsWindow.DialogMode.CommonOptions
            : OptionsWindow.DialogMode.SoundOptions;
        OptionsWindow window = new OptionsWindow(true, MahjongScript.GameScript.State == GameScript.GameState.Mahjong,
            mode);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        buttonsShow(false);
        State = WindowState.Options;
        HintButton.Paused = true;
        SkipButton.Paused = true;
    }

    // Loads main menu
    public void loadMainMenu()
    {
        // Saves before leaving, because the coroutine loads another scene after a short fade.
        if (MahjongScript != null)
        {
            MahjongScript.saveGame();
        }
        StartCoroutine(mainMenuCoroutine());
    }

    /// <summary>
    /// The lookups below must run in this order. MahjongScript has to be found before any
    /// localization string is read, and each element's resting position has to be recorded before
    /// the first buttonsShow call, because the slide animation lerps from those fields.
    /// </summary>
    private void Start()
    {
        // Look up Script pointers
        GameObject cameraObject = GameObject.Find("camera");
        UIAffector = cameraObject.GetComponent<UIAffector>();
        MahjongScript = cameraObject.GetComponent<MahjongScript>();
        mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        // Find and init UI fader
        GameObject faderPref = (GameObject) Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject));
        mFader = Instantiate(faderPref);
        mFader.transform.SetParent(mCanvas.transform, false);
        mFader.name = "ui_fader";
        mFaderScript = mFader.GetComponent<UIFaderScript>();
        mFaderScript.Speed = 1f;
        // Find and init top stars
        TopStarsObject = mCanvas.transform.Find("safe_area").Find("topstars").gameObject;
        TopStarsObjectInitPosition = TopStarsObject.transform.position;
        TopStarsText = TopStarsObject.transform.Find("caption").GetComponent<Text>();
        TopStarsText.text = MahjongScript.GameScript.Localization.getString("bestresult");
        TopStars = new Image[3] {
            TopStarsObject.transform.Find("star1").GetComponent<Image>(),
            TopStarsObject.transform.Find("star2").GetComponent<Image>(),
            TopStarsObject.transform.Find("star3").GetComponent<Image>()
        };
        TopStarShadows = new Image[3] {
            TopStarsObject.transform.Find("starshadow1").GetComponent<Image>(),
            TopStarsObject.transform.Find("starshadow2").GetComponent<Image>(),
            TopStarsObject.transform.Find("starshadow3").GetComponent<Image>()
        };
        // The star rows start hidden and appear only when buttonsShowCoroutine shows the HUD.
        showTopStars(false);
        // Find and init your stars
        YourStarsObject = mCanvas.transform.Find("safe_area").Find("yourstars").gameObject;
        YourStarsObjectInitPosition = YourStarsObject.transform.position;
        YourStarsText = YourStarsObject.transform.Find("caption").GetComponent<Text>();
        YourStarsText.text = MahjongScript.GameScript.Localization.getString("yourresult");
        YourStars = new Image[3] {
            YourStarsObject.transform.Find("star1").GetComponent<Image>(),
            YourStarsObject.transform.Find("star2").GetComponent<Image>(),
            YourStarsObject.transform.Find("star3").GetComponent<Image>()
        };
        YourStarShadows = new Image[3] {
            YourStarsObject.transform.Find("starshadow1").GetComponent<Image>(),
            YourStarsObject.transform.Find("starshadow2").GetComponent<Image>(),
            YourStarsObject.transform.Find("starshadow3").GetComponent<Image>()
        };
        showYourStars(false);
        // Find and init buttons
        MenuButton =
            mCanvas.transform.Find("menu_button").GetComponent<SimpleButtonScript>();
        MenuButton.setText(MahjongScript.GameScript.Localization.getString("menu"));
        MenuButton.addListener(handleMenuClick);
        MenuButton.setVisible(false);
        MenuButtonInitPosition = MenuButton.transform.position;
        InfoText = MenuButton.transform.Find("info_text").GetComponent<Text>();
        InfoText.enabled = false;
        ShuffleButton =
            mCanvas.transform.Find("shuffle_button").GetComponent<SimpleButtonScript>();
        // In Ispy the shuffle slot acts as an instructions button; handleShuffleClick makes the
        // same choice when clicked.
        if (MahjongScript.GameScript.State != GameScript.GameState.Ispy)
        {
            ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("shuffle"));
        }
        else
        {
            ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("instructions"));
        }
        ShuffleButton.addListener(handleShuffleClick);
        ShuffleButton.setVisible(false);
        ShuffleButtonInitPosition = ShuffleButton.transform.position;
        HintButton =
            mCanvas.transform.Find("hint_button").GetComponent<ProgressButtonScript>();
        HintButton.setText(MahjongScript.GameScript.Localization.getString("hint"));
        // Both progress buttons start counting at once but stay hidden until the HUD is shown. The
        // skip timer starts with the Mahjong value, and onIspyLaunched switches it to the Ispy
        // value.
        HintButton.Duration = HintDuration;
        HintButton.State = ProgressButtonScript.ProgressState.InProgress;
        HintButton.addListener(handleHintClick);
        HintButton.show(false);
        HintButtonInitPosition = HintButton.transform.position;
        SkipButton =
            mCanvas.transform.Find("skip_button").GetComponent<ProgressButtonScript>();
        SkipButton.setText(MahjongScript.GameScript.Localization.getString("skip"));
        SkipButton.Duration = SkipMahjongDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        SkipButton.addListener(handleSkipClick);
        SkipButton.show(false);
        SkipButtonInitPosition = SkipButton.transform.position;
        // Find other UI elements
        ClickToContinue = mCanvas.transform.Find("click_to_continue").GetComponent<ClickToContinueScript>();
        // Joystick
        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc += handleJoystick;
        }
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc -= handleJoystick;
        }
    }

    /// <summary>
    /// In Ispy this swaps the shuffle button's sprite to the help icon and points its hint at the
    /// "instructions" key. Outside Ispy it does nothing.
    /// </summary>
    public void updateShuffleButton()
    {
        if (MahjongScript.GameScript.State == GameScript.GameState.Ispy)
        {
            Sprite spriteInstructions = Resources.Load("gfx/ui/01_help", typeof(Sprite)) as Sprite;
            ShuffleButton.setButtonSprite(spriteInstructions);
            // hack to update text
            if (ShuffleButton.Hint != null)
            {
                ShuffleButton.Hint.LocKey = "instructions";
            }
        }
    }

    /// <summary>
    /// Starts a fresh hint cycle. The counter goes back to zero so the next wait is plain
    /// HintDuration again.
    /// </summary>
    public void resetHintDuration()
    {
        HintCounter = 0;
        if (HintButton != null)
        {
            HintButton.Duration = HintDuration;
            HintButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    /// <summary>
    /// Picks the skip timer for the current game state and restarts it.
    /// </summary>
    public void resetSkipDuration()
    {
        if (ShuffleButton != null)
        {
            SkipButton.Duration = (MahjongScript.GameScript.State == GameScript.GameState.Ispy)
                ? SkipIspyDuration
                : SkipMahjongDuration;
            SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    private void handleMenuClick()
    {
        showOptions();
    }

    private void handleShuffleClick()
    {
        if (MahjongScript != null)
        {
            if (MahjongScript.IspyScript != null)
            {
                showIspyInstructions(MahjongScript.IspyScript.GameMode);
            }
            else
            {
                MahjongScript.shuffle();
            }
        }
    }

    /// <summary>
    /// Each hint lengthens the next wait. The counter is incremented before the multiply, so in
    /// easy mode the third hint sets 30 + 3 * 10 = 60 and in hard mode the first sets 120 + 1 * 40
    /// = 160. The your-stars row is refreshed because showYourStars reads the profile's hint flag.
    /// </summary>
    private void handleHintClick()
    {
        if (MahjongScript != null)
        {
            MahjongScript.hint();
            HintButton.Duration = HintDuration + (++HintCounter) * HintIncrease;
            HintButton.State = ProgressButtonScript.ProgressState.InProgress;
            showYourStars(true);
        }
    }

    private void handleSkipClick()
    {
        showAlertSkip();
    }

    /// <summary>
    /// A fader click closes the topmost window: the loop follows the Overlap chain to its end and
    /// hides that window as not successful. Clicks do nothing while the level-complete dialog is
    /// open or when no window exists.
    /// </summary>
    private void handleFaderClicked()
    {
        if (State == WindowState.LevelComplete)
        {
            return;
        }
        UIWindow currentWindow = mCurrentWindow;
        if (currentWindow == null)
        {
            return;
        }
        while (currentWindow.Overlap != null)
        {
            currentWindow = currentWindow.Overlap;
        }
        if (currentWindow != null)
        {
            currentWindow.hide(false);
        }
    }

    /// <summary>
    /// Entering Ispy switches the skip timer to the Ispy value, relabels the shuffle slot as
    /// instructions and brings the HUD in.
    /// </summary>
    public void onIspyLaunched()
    {
        SkipButton.Duration = SkipIspyDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("instructions"));
        showButtons(true);
        updateShuffleButton();
    }

    /// <summary>
    /// Leaving Ispy restores the Mahjong skip timer and slides the HUD out.
    /// </summary>
    public void onIspyFinished()
    {
        SkipButton.Duration = SkipMahjongDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        showButtons(false);
    }

    /// <summary>
    /// Guards against calls made before Start has found all four buttons, since the slide animation
    /// uses every one of them.
    /// </summary>
    public void showButtons(bool visible)
    {
        if ((MenuButton != null) && (HintButton != null) && (SkipButton != null) && (ShuffleButton != null))
        {
            buttonsShow(visible);
        }
    }

    /// <summary>
    /// Shows the stored best result for this level and layout. The row stays hidden in Ispy, for a
    /// level not found by getLevelIndex, or when the best result is 0 or less. For a best of 2, all
    /// three shadows show with stars 1 and 2 over them.
    /// </summary>
    private void showTopStars(bool visible)
    {
        if (MahjongScript.GameScript.State == GameScript.GameState.Ispy)
        {
            visible = false;
        }
        int index = visible ? MahjongScript.GameScript.GamePlay.getLevelIndex(MahjongScript.GameScript.Level.LevelName) : -1;
        int result = 0;
        if (index != -1)
        {
            result = MahjongScript.GameScript.ProfileMgr.getBestResult(index,
            MahjongScript.GameScript.Level.CurrentLayoutIndex);
        }
        if (result <= 0)
        {
            visible = false;
        }
        TopStarsText.enabled = visible;
        foreach (Image star in TopStarShadows)
        {
            star.enabled = visible;
        }
        for (int i = 1; i <= 3; i++)
        {
            TopStars[i - 1].enabled = visible && (i <= result);
        }
    }

    /// <summary>
    /// Shows this attempt's expected stars from profile flags: 1 if a hint was used, otherwise 2 if
    /// a shuffle was used, otherwise 3. The row is hidden in Ispy.
    /// </summary>
    private void showYourStars(bool visible)
    {
        if (MahjongScript.GameScript.State == GameScript.GameState.Ispy)
        {
            visible = false;
        }
        bool hintUsed = MahjongScript.GameScript.ProfileMgr.getBool("hintused");
        bool shuffleUsed = MahjongScript.GameScript.ProfileMgr.getBool("shuffleused");
        int result = hintUsed ? 1 : (shuffleUsed ? 2 : 3);
        YourStarsText.enabled = visible;
        YourStarShadows[0].enabled = visible;
        YourStarShadows[1].enabled = visible;
        YourStarShadows[2].enabled = visible;
        for (int i = 1; i <= 3; i++)
        {
            YourStars[i - 1].enabled = visible && (i <= result);
        }
    }

    /// <summary>
    /// Builds a "level.layout" label with both numbers counted from 1. For level index 4 and layout
    /// index 0 it reads "5.1" in Mahjong and "5.2" in Ispy, because Ispy adds one more. A level
    /// that getLevelIndex cannot find shows its name instead of a number.
    /// </summary>
    private void showInfoText(bool visible)
    {
        if (visible)
        {
            int index = MahjongScript.GameScript.GamePlay.getLevelIndex(MahjongScript.GameScript.Level
                .LevelName);
            string infoText = (index != -1)
                ? (index + 1).ToString()
                : MahjongScript.GameScript.Level.LevelName;
            infoText += ".";
            int layoutIndex = MahjongScript.GameScript.Level.CurrentLayoutIndex + 1;
            if (MahjongScript.GameScript.State == GameScript.GameState.Ispy)
            {
                layoutIndex++;
            }
            infoText += layoutIndex.ToString();
            InfoText.text = infoText;
            InfoText.enabled = true;
        }
        else
        {
            InfoText.enabled = false;
        }
    }

    /// <summary>
    /// The HUD is hidden while a dialog plays and while tiles fly in or out, and it returns only
    /// when onTilesFliedIn fires.
    /// </summary>
    public void onDialogLaunched()
    {
        showButtons(false);
    }

    public void onDialogFinished()
    {
    }

    public void onTilesFlyOut()
    {
        showButtons(false);
    }

    public void onTilesFlyIn()
    {
        showButtons(false);
    }

    public void onTilesFliedIn()
    {
        showButtons(true);
    }

    /// <summary>
    /// Reads the closing window's state before resetting it, because every branch below depends on
    /// it. After a confirmed skip, the skip happens and the Mahjong skip timer restarts. The
    /// buttons come back unless the window was Instructions or MahjongComplete, or was a Skip,
    /// Options or LevelComplete window closed successfully. Closing Options with true leaves the
    /// HUD hidden; closing it with false brings it back. Both timers are unpaused in every case.
    /// </summary>
    private void onHide(bool successfully)
    {
        WindowState state = State;
        if (state != WindowState.MahjongComplete)
        {
            hideFader();
        }
        mCurrentWindow = null;
        State = WindowState.None;
        // process skip
        if (state == WindowState.Skip && successfully)
        {
            MahjongScript.skip();
            SkipButton.Duration = SkipMahjongDuration;
            SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
        if ((state != WindowState.Skip && state != WindowState.Options && state != WindowState.LevelComplete ||
            !successfully) && state != WindowState.Instructions && state != WindowState.MahjongComplete)
        {
            buttonsShow(true);
        }
        SkipButton.Paused = false;
        HintButton.Paused = false;
    }

    public WindowState State
    {
        get { return mState; }
        set { mState = value; }
    }

    public UIFaderScript UIFaderScript
    {
        get { return mFaderScript; }
    }

    //*************************************************************************
    // Buttons
    //*************************************************************************
    private void buttonsShow(bool show)
    {
        if (ButtonsCoroutine != null)
        {
            StopCoroutine(ButtonsCoroutine);
        }
        ButtonsCoroutine = StartCoroutine(buttonsShowCoroutine(show));
    }

    /// <summary>
    /// When showing, every element is enabled first and then slides from its hidden offset to its
    /// resting spot. When hiding, the elements slide out first and are disabled only at the end, so
    /// they stay visible during the motion.
    /// </summary>
    private IEnumerator buttonsShowCoroutine(bool show)
    {
        if (show)
        {
            // Show top stars
            showTopStars(true);
            // Show your stars
            showYourStars(true);
            // Show menu button
            MenuButton.setVisible(true);
            showInfoText(true);
            // Show shuffle button
            ShuffleButton.setVisible(true);
            // Show hint button
            HintButton.show(true);
            // Show skip button
            SkipButton.show(true);
            // Animate showing
            MenuButton.Animator.SetTrigger("show");
            ShuffleButton.Animator.SetTrigger("show");
            HintButton.Animator.SetTrigger("show");
            SkipButton.Animator.SetTrigger("show");
        }
        bool finished = false;
        float progress = 0;
        // Each element hides by moving outward along QuitBkHideShift. The star rows move only
        // vertically, in opposite directions, and the four buttons move diagonally toward their
        // own corners.
        Vector3 topStarsObjectTarget = TopStarsObjectInitPosition + new Vector3(0, MainMenuUI.QuitBkHideShift.y);
        Vector3 yourStarsObjectTarget = YourStarsObjectInitPosition + new Vector3(0, -MainMenuUI.QuitBkHideShift.y);
        Vector3 menuButtonTarget = MenuButtonInitPosition + new Vector3(MainMenuUI.QuitBkHideShift.x, MainMenuUI.QuitBkHideShift.y);
        Vector3 shuffleButtonTarget = ShuffleButtonInitPosition + new Vector3(-MainMenuUI.QuitBkHideShift.x, MainMenuUI.QuitBkHideShift.y);
        Vector3 hintButtonTarget = HintButtonInitPosition + new Vector3(-MainMenuUI.QuitBkHideShift.x, -MainMenuUI.QuitBkHideShift.y);
        Vector3 skipButtonTarget = SkipButtonInitPosition + new Vector3(MainMenuUI.QuitBkHideShift.x, -MainMenuUI.QuitBkHideShift.y);
        while (!finished)
        {
            // Process progress
            progress += Time.deltaTime * 3;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }
            // Process alpha
            float alpha = show ? (1f - progress) : (progress);
            // Set positions
            TopStarsObject.transform.position =
                Vector3.Lerp(TopStarsObjectInitPosition, topStarsObjectTarget, alpha);
            YourStarsObject.transform.position =
                Vector3.Lerp(YourStarsObjectInitPosition, yourStarsObjectTarget, alpha);
            MenuButton.transform.position =
                Vector3.Lerp(MenuButtonInitPosition, menuButtonTarget, alpha);
            ShuffleButton.transform.position =
                Vector3.Lerp(ShuffleButtonInitPosition, shuffleButtonTarget, alpha);
            HintButton.transform.position =
                Vector3.Lerp(HintButtonInitPosition, hintButtonTarget, alpha);
            SkipButton.transform.position =
                Vector3.Lerp(SkipButtonInitPosition, skipButtonTarget, alpha);
            yield return null;
        }
        if (!show)
        {
            // Hide top stars
            showTopStars(false);
            // Hide your stars
            showYourStars(false);
            // Hide menu button
            MenuButton.setVisible(false);
            showInfoText(false);
            // Hide shuffle button
            ShuffleButton.setVisible(false);
            // Hide hint button
            HintButton.show(false);
            // Hide skip button
            SkipButton.show(false);
        }
        // Clearing the handle marks that no slide is running.
        ButtonsCoroutine = null;
    }

    //*************************************************************************
    // Main menu loader
    //*************************************************************************
    private IEnumerator mainMenuCoroutine()
    {
        // Muffles the music and fades the screen from 0.5 to 1. After waiting one second it loads
        // the "map" scene.
        MahjongScript.MusicScript.muffleDown();
        UIFaderScript.startShowing(null, 0.5f, 1, 1.0f);
        yield return new WaitForSeconds(1f);
        SceneManager.LoadScene("map");
    }

    //*************************************************************************
    // Mahjong complete window coroutines
    //*************************************************************************
    public IEnumerator mahjongCompleteWindowShowStarsCoroutine(AppearLerp appearLerp,
        MahjongCompleteWindow window)
    {
        // For a result above zero the music is muffled before the celebration. A zero result gets
        // no muffle, no stars and no music change, and its buttons appear as soon as the fade
        // ends.
        if (window.Result > 0)
        {
            window.MusicScript.muffleDown();
        }
        // The stars fade in with the window's appear progress and copy the panel's scale each
        // frame, so they grow with the window.
        while (!appearLerp.Finished)
        {
            window.setStarsAlpha(appearLerp.Progress);
            window.Stars.transform.localScale = window.CurrentPanel.transform.localScale;
            yield return null;
        }
        window.setStarsAlpha(1f);
        if (window.Result > 0)
        {
            yield return new WaitForSeconds(1f);
            // The jingle's volume comes from the profile's "music" value scaled to 0 to 1, so a
            // setting of 80 plays at 0.8.
            SoundManager.playSoundCustomVolume("CR_Mission Complete_02", MahjongScript.GameScript.ProfileMgr.getInt("music")
                / 100f);
            // Stars are revealed one by one up to Result, half a second apart, each with its own
            // sound.
            for (int i = 1; i <= window.Result; i++)
            {
                window.Stars.transform.Find("stars").Find("star" + i).gameObject.SetActive(true);
                SoundManager.playSound("star");
                yield return new WaitForSeconds(0.5f);
            }
        }
        window.NextButton.setVisible(true);
        window.NextButton.Animator.SetTrigger("show");
        window.ReplayButton.setVisible(true);
        window.ReplayButton.Animator.SetTrigger("show");
        // ShowStarsCoroutine is cleared once the buttons are up. The music switch below still runs
        // four seconds later for a result above zero.
        window.ShowStarsCoroutine = null;
        if (window.Result > 0)
        {
            yield return new WaitForSeconds(4f);
            window.MusicScript.selectGroup("game", string.Empty, false);
        }
    }

    public IEnumerator mahjongCompleteWindowHideStarsCoroutine(AppearLerp appearLerp,
        MahjongCompleteWindow window)
    {
        // The panel is read once here, and the stars keep copying its scale while they fade out.
        // They are destroyed and the reference cleared only after the lerp finishes.
        GameObject currentPanel = window.CurrentPanel;
        while (!appearLerp.Finished)
        {
            window.setStarsAlpha(1f - appearLerp.Progress);
            window.Stars.transform.localScale = currentPanel.transform.localScale;
            yield return null;
        }
        Destroy(window.Stars);
        window.Stars = null;
    }

    /// <summary>
    /// Turns the shine about its Z axis at 10 degrees per second. The loop has no exit, so it runs
    /// until the coroutine is stopped or its host is destroyed.
    /// </summary>
    public IEnumerator mahjongCompleteWindowRotateShineCoroutine(MahjongCompleteWindow window)
    {
        while (true)
        {
            window.Shine.transform.Rotate(0, 0, Time.deltaTime * 10);
            yield return null;
        }
    }

    //*************************************************************************
    // Handle Joystick
    //*************************************************************************
    private void handleJoystick(ButtonState button, Vector2 analogStickL, Vector2 analogStickR)
    {
        // Only the first frame of a press is handled, so holding a button does not fire it again.
        if (button.PressState == ButtonPressState.JustPressed)
        {
            if (mCurrentWindow != null)
            {
                // Handle level complete window
                if (State == WindowState.LevelComplete && button.Button == ButtonType.A &&
                    UIAffector.isFinished(mCurrentWindow.CurrentPanel))
                {
                    mCurrentWindow.hide(false);
                }
                else
                if (State == WindowState.Skip && (button.Button == ButtonType.A || button.Button == ButtonType.B) &&
                    UIAffector.isFinished(mCurrentWindow.CurrentPanel))
                {
                    mCurrentWindow.hide(button.Button == ButtonType.A);
                }
                // Handle general case
                else if (button.Button == ButtonType.X)
                {
                    mCurrentWindow.hide(false);
                }
            }
            else
            {
                // With no window open, the press goes to the first HUD button whose JoystickButton
                // matches, checked in the order menu, shuffle, hint, skip.
                if (button.Button == MenuButton.JoystickButton)
                {
                    MenuButton.click();
                }
                else if (button.Button == ShuffleButton.JoystickButton)
                {
                    ShuffleButton.click();
                }
                else if (button.Button == HintButton.JoystickButton)
                {
                    HintButton.click();
                }
                else if (button.Button == SkipButton.JoystickButton)
                {
                    SkipButton.click();
                }
            }
        }
    }
}
