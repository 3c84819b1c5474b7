/*
 * Shows the end-of-mahjong dialog with the caption, the reward text for Result and up to
 * BestResult stars, plus a separate stars object whose frame, shine and dark stars fade with the
 * dialog. show builds all of it and starts two coroutines on the camera's MahjongUI: one receives
 * the appear lerp, the other rotates the shine, and both get this window so they can call back
 * into it, for example to setStarsAlpha. The Replay and Next buttons start hidden and ignore
 * clicks while ShowStarsCoroutine is set. Next runs internalHide, which reports success through
 * OnHide, stops the shine rotation and starts the disappear animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MahjongCompleteWindow : UIWindow {

    private MahjongUI MahjongUI;
    private GameScript GameScript;
    
    public GameObject Stars;    
    private SpriteRenderer Frame;   
    public SpriteRenderer Shine;
    private Color ShineInitColor;
    private SpriteRenderer Darkstar1;
    private SpriteRenderer Darkstar2;
    private SpriteRenderer Darkstar3;
    private Color DarkstarInitColor;

    public SimpleButtonScript NextButton;
    public SimpleButtonScript ReplayButton;

    public Coroutine ShowStarsCoroutine = null;
    private Coroutine RotateShineCoroutine = null;

    /// <summary>
    /// Set Result and BestResult before calling show: Result picks the reward text key, and
    /// BestResult sets how many panel stars are active.
    /// </summary>
    public int Result = 0;
    public int BestResult = 0;
    public MusicScript MusicScript;

    public MahjongCompleteWindow()
    {

    }

    public void show()
    {
        // If a panel is already open, show returns at once; internalHide clears CurrentPanel so
        // that show can run again.
        if (CurrentPanel != null)
        {
            return;
        }

        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();

        GameObject cameraObj = GameObject.Find("camera");
        MahjongUI = cameraObj.GetComponent<MahjongUI>();

        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        GameObject canvas = GameObject.Find("Canvas");
        GameObject dialog_res = Resources.Load("prefabs/ui/dialog_mahjongcomplete_pref", typeof(GameObject)) as GameObject;
       
        CurrentPanel = GameObject.Instantiate(dialog_res);
        CurrentPanel.transform.SetParent(canvas.transform, false);

        ReplayButton = CurrentPanel.transform.Find("replay_button").GetComponent<SimpleButtonScript>();
        ReplayButton.setText(GameScript.Localization.getString("replay"));
        ReplayButton.addListener(handleReplayClick);
        ReplayButton.setVisible(false);

        NextButton = CurrentPanel.transform.Find("next_button").GetComponent<SimpleButtonScript>();
        NextButton.setText(GameScript.Localization.getString("next")); 
        NextButton.addListener(handleNextClick);
        NextButton.setVisible(false);

		CurrentPanel.transform.Find("caption").GetComponent<Text>().text = GameScript.Localization.getString("mahjongcomplete");

        CurrentPanel.transform.Find("best_result_text").GetComponent<Text>().text = GameScript.Localization.getString("bestresult");

        // For example, Result 2 reads the key level.reward2.
        CurrentPanel.transform.Find("result_text").GetComponent<Text>().text = GameScript.Localization.getString("level.reward" + Result);

        GameObject stars_pref = Resources.Load("prefabs/scene/stars_pref", typeof(GameObject)) as GameObject;
        Stars = GameObject.Instantiate(stars_pref);
        Frame = Stars.transform.Find("frame").GetComponent<SpriteRenderer>();
        Shine = Stars.transform.Find("shine").GetComponent<SpriteRenderer>();
        ShineInitColor = Shine.color;
        Darkstar1 = Stars.transform.Find("darkstar1").GetComponent<SpriteRenderer>();
        Darkstar2 = Stars.transform.Find("darkstar2").GetComponent<SpriteRenderer>();
        Darkstar3 = Stars.transform.Find("darkstar3").GetComponent<SpriteRenderer>();
        // Only Darkstar1's colour is sampled, and setStarsAlpha applies that same base colour to
        // all three dark stars.
        DarkstarInitColor = Darkstar1.color;

        for (int i = 1; i <= 3; i++)
        {
            GameObject star = CurrentPanel.transform.Find("star" + i).gameObject;
            // Stars 1 up to BestResult are active: BestResult 0 shows none, and 3 or more shows
            // all three.
            star.SetActive(i <= BestResult);
        }

        proc.AppearLerp lerp = applyAppear(true, false);

        // Both handles are kept so the click handlers can test ShowStarsCoroutine and internalHide
        // can stop the shine rotation.
        ShowStarsCoroutine = MahjongUI.StartCoroutine(MahjongUI.mahjongCompleteWindowShowStarsCoroutine(lerp, this));
        RotateShineCoroutine = MahjongUI.StartCoroutine(MahjongUI.mahjongCompleteWindowRotateShineCoroutine(this));
    }

    private void internalHide(bool successfully)
    {   
        if (OnHide != null)
        {
            // OnHide fires before the stars are torn down and passes the success flag through.
            OnHide(successfully);
        }

        if (RotateShineCoroutine != null)
        {
            MahjongUI.StopCoroutine(RotateShineCoroutine);
            RotateShineCoroutine = null;
        }

        for (int i = 1; i <= 3; i++ )
        {
            // Destroys the three star children under the stars object's "stars" child; the frame,
            // shine and dark stars stay for the hide coroutine to fade.
            GameObject.Destroy(Stars.transform.Find("stars").Find("star" + i).gameObject);
        }
        
        proc.AppearLerp lerp = applyAppear(false, true);

        // The disappear lerp and this window go to the hide coroutine, which runs after
        // CurrentPanel has been cleared.
        MahjongUI.StartCoroutine(MahjongUI.mahjongCompleteWindowHideStarsCoroutine(lerp, this));
        CurrentPanel = null;
    }

    private void handleReplayClick()
    {
        // Replay is ignored while the star animation handle is set. When it runs, the window stays
        // open and MahjongScript restarts the current mahjong.
        if (ShowStarsCoroutine == null)
        {
            MahjongUI.MahjongScript.replayCurrentMahjong();
        }
    }

    private void handleNextClick()
    {
        if (ShowStarsCoroutine == null)
        {
            internalHide(true);
        }
    }

    public void setStarsAlpha(float alpha)
    {
        // The frame is set to white, while the shine and dark stars keep their initial rgb and
        // scale their initial alpha: an initial 0.8 at alpha 0.5 gives 0.4.
        Frame.color = new Color(1, 1, 1, alpha);

        Shine.color = new Color(ShineInitColor.r, ShineInitColor.g, ShineInitColor.b, ShineInitColor.a * alpha);

        Color darkColor = new Color(DarkstarInitColor.r, DarkstarInitColor.g, DarkstarInitColor.b, DarkstarInitColor.a * alpha);
        
        Darkstar1.color = darkColor;
        Darkstar2.color = darkColor;
        Darkstar3.color = darkColor;
    }
}
