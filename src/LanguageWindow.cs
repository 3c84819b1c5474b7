/*
 * Builds the language picker dialog: show puts the panel under the Canvas, fills it with one flag
 * button per localization key, and wires the close, click and hide handlers. Each flag button's
 * object name is set to its language key, and click, stick navigation and the A button all pass
 * that name to selectLanguage. With a joystick enabled, a StickMap over the buttons and a
 * selection frame track SelectedIndex, and handleJoystick moves it. Picking a known language
 * stores it in the profile, saves, and loads the main menu scene. Hiding the window removes both
 * the joystick handler and the hide handler.
 */
using static Joystick;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class LanguageWindow:UIWindow
{
    private GameScript GameScript;
    private Image Selection;
    /// <summary>
    /// Filled only when the joystick is enabled, and index i matches LocKeys[i]; a slot stays null
    /// when that language has no flag sprite.
    /// </summary>
    private GameObject[] LanguageButtons;

    private StickMap StickMap = new StickMap();

    //-1 means no button is selected, e.g. when player hasn't used a joystick, yet
    private int SelectedIndex = -1;

    public LanguageWindow()
    {

    }

    public void show()
    {
        // GameScript must be set before initButtons runs, because initButtons reads LocKeys and
        // CurrentLanguage from it.
        GameScript = GameObject.Find("game").GetComponent<GameScript>();
        GameObject canvas = GameObject.Find("Canvas");
        GameObject dialog_res = Resources.Load("prefabs/ui/dialog_language_pref", typeof(GameObject)) as GameObject;
        CurrentPanel = GameObject.Instantiate(dialog_res);
        CurrentPanel.transform.SetParent(canvas.transform, false);

        CurrentPanel.transform.Find("text").GetComponent<Text>().text = GameScript.Localization.getString("select_language");
        initButtons();
        CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>().addListener(handleCloseClick);
        
        applyAppear();

        // These handlers are subscribed here and removed in handleHide, so each shown window holds
        // one joystick handler at a time.
        OnHide += handleHide;
        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc += handleJoystick;
        }
    }

    private void initButtons()
    {
        GameObject b_res = Resources.Load("prefabs/ui/language_button_pref", typeof(GameObject)) as GameObject;
        Transform buttons_transform = CurrentPanel.transform.Find("buttons");
        string[] all_languages = GameScript.Localization.LocKeys;
        
        Vector2 b_size = (b_res.transform as RectTransform).rect.size;
        //space between buttons
        float s = b_size.x / 4.0f;
        // The row's left edge is at minus half the total width, and adding half a button gives the
        // first centre. Example: width 100 gives s 25; with three languages the total is 350, so
        // the centres are -125, 0 and 125, centred on the buttons parent.
        float button_x = (-(b_size.x * all_languages.Length + (all_languages.Length - 1) * s) / 2.0f) + (b_size.x / 2.0f);

        if (Joystick.Impl.Enabled)
        {
            LanguageButtons = new GameObject[all_languages.Length];
        }

        for (int i = 0; i < all_languages.Length; i++)
        {
            string lang_name = all_languages[i];
            // A language without a gfx/ui/flag_<key> sprite is skipped, but positions still use i,
            // so it leaves an empty slot in the row.
            Sprite flag_sprite = Resources.Load("gfx/ui/flag_" + lang_name, typeof(Sprite)) as Sprite;
            if (flag_sprite == null)
            {
                continue;
            }

            GameObject button = GameObject.Instantiate(b_res);
            button.GetComponent<Image>().sprite = flag_sprite;
            button.transform.SetParent(buttons_transform, false);
            button.transform.localPosition = new Vector2(button_x + (b_size.x + s) * i, 0.0f);
            // The object name carries the language key, and the click handler and the stick code
            // read it back.
            button.name = lang_name;

            button.GetComponent<Button>().onClick.AddListener(handleLanguageButtonClick);

            if (Joystick.Impl.Enabled)
            {
                LanguageButtons[i] = button;
                // The first flag is selected until the current language's flag is found.
                if (SelectedIndex == -1 || lang_name.ToLower().Trim() == GameScript.Localization.CurrentLanguage)
                {
                    SelectedIndex = i;
                }
            }
        }

        // Without a joystick, or with no flag at all, the first slot is used.
        if (SelectedIndex == -1)
        {
            SelectedIndex = 0;
        }

        if (Joystick.Impl.Enabled)
        {
            GameObject selection_res = Resources.Load("prefabs/ui/langsel_pref", typeof(GameObject)) as GameObject;
            Selection = GameObject.Instantiate(selection_res).GetComponent<Image>();
            Selection.transform.SetParent(buttons_transform, false);

            // StickMap receives the array as it is, with any null slots left in place.
            StickMap.initNodes(LanguageButtons);

            updateSelectionPosition();
        }
    }

    private void updateSelectionPosition()
    {        
        if (Selection == null)
        {
            return;
        }
        Vector3 postion = new Vector3(0.0f, 0.0f, 0.0f);
        if (SelectedIndex >= 0 && SelectedIndex < LanguageButtons.Length)
        {
            postion = LanguageButtons[SelectedIndex].transform.position;
        }
        Selection.transform.position = postion;

        // Keeps StickMap's selected node in step with SelectedIndex, matched by button name.
        StickMap.SelectedNode = StickMap.getNode(LanguageButtons[SelectedIndex].name);
    }

    private void stickSelect(StickMap.Node node)
    {
        if (node == null)
        {
            return;
        }
        // Maps a StickMap node back to an index by button name and skips null slots; the click
        // sound plays only when a match is found.
        for (int i = 0; i < LanguageButtons.Length; i++)
        {
            if (LanguageButtons[i] != null && LanguageButtons[i].name == node.Name)
            {
                SelectedIndex = i;
                updateSelectionPosition();
                SoundManager.playSound("click");
                break;
            }
        }
    }

    public void selectLanguage(string language)
    {
        // The window closes first, so an unknown language closes it without changing the language
        // or the scene.
        hide();
        if (GameScript.Localization.hasLanguage(language))
        {
            GameScript.Localization.selectLanguage(language);
            GameScript.ProfileMgr.LocLanguage = language;
            GameScript.ProfileMgr.save();
            SceneManager.LoadScene("mainmenu");
        }
    }

    private void handleHide(bool success)
    {
        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc -= handleJoystick;
        }
        OnHide -= handleHide;
    }

    private void handleLanguageButtonClick()
    {
        // The shared listener receives no argument, so the clicked flag is taken from the
        // EventSystem's currently selected object.
        GameObject clickedButton = EventSystem.current.currentSelectedGameObject;
        if (clickedButton == null)
        {
            return;
        }
        selectLanguage(clickedButton.name);
    }

    private void handleCloseClick()
    {
        hide();
    }

    private void handleJoystick(ButtonState button, Vector2 analogStickL, Vector2 analogStickR)
    {
        if (button.Button == Joystick.ButtonType.StickL)
        {        
            // Both JustPressed and Pressed are handled, so the selection keeps responding while
            // the stick is held.
            if (button.PressState == ButtonPressState.JustPressed || button.PressState == ButtonPressState.Pressed)
            {
                if (StickMap.SelectedNode == null)
                {
                    // With no node selected yet, the node nearest the origin is selected first,
                    // and then the stick direction is applied.
                    stickSelect(StickMap.getNearest(new Vector2(0.0f, 0.0f)));
                }
                StickMap.Node node = StickMap.stickNoNeighbor(analogStickL);                
                if (node != null)
                {
                    stickSelect(node);
                }
            }
        }
        else if (button.Button == Joystick.ButtonType.A)
        {
            if (button.PressState == ButtonPressState.JustPressed && SelectedIndex != -1)
            {
                selectLanguage(LanguageButtons[SelectedIndex].name);
            }
        }

    }
}
