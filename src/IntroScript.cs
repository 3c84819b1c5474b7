/*
 * Plays the opening sequence as one coroutine. The "long ago" text fades in, then fades and grows
 * out. Two character dialogs follow, with a background glow and a change of music between them,
 * and the sequence ends with a fade and the mahjong scene. Clicks reach the active dialog through
 * the input handler in LateUpdate, and the coroutine waits until that dialog reports it is done.
 * Localized text and dialog data come from the persistent "game" object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

class IntroScript : MonoBehaviour
{
    private Canvas mCanvas;
    private UIFaderScript mFaderScript;
    
    private CameraCtrl CameraCtrl;

    private Text LongAgoText;
    private GameObject CharacterPref;
	/// <summary>
	/// Holds the active dialog's character; the coroutine polls it and reads null as "dialog
	/// finished".
	/// </summary>
	private CharacterScript CharacterScript;
	private GameScript GameScript;
	private Material BkgMaterial;
    public ClickToContinueScript ClickToContinue;
	public MusicScript MusicScript;
    private InputHandler InputHandler;
    
    public IntroScript()
    {
    }
    
    void Start()
    {
        InputHandler = new InputHandler();
        mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        
        GameObject faderPrefab = Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject)) as GameObject;
        GameObject fader = GameObject.Instantiate(faderPrefab);
        fader.transform.SetParent(mCanvas.transform, false);
        fader.name = "ui_fader";
        mFaderScript = fader.GetComponent<UIFaderScript>();
        mFaderScript.Speed = 0.5f;
        mFaderScript.HideOnStart = false;
        
		GameObject cameraObj = GameObject.Find("camera");
        Camera camera = cameraObj.GetComponent<Camera>();
        CameraCtrl = new CameraCtrl(camera);
        
        CharacterPref = Resources.Load("prefabs/scene/character_pref", typeof(GameObject)) as GameObject;
		
		GameScript = GameObject.Find("game").GetComponent<GameScript>();
        
        ClickToContinue = mCanvas.transform.Find("click_to_continue").GetComponent<ClickToContinueScript>();

        LongAgoText = mCanvas.transform.Find("long_ago_text").GetComponent<Text>();
		LongAgoText.gameObject.SetActive(false);
		LongAgoText.transform.SetAsLastSibling();
        LongAgoText.text = GameScript.Localization.getString("longago");
		
		BkgMaterial = GameObject.Find("bkg").GetComponent<SpriteRenderer>().material;
		MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
		MusicScript.selectGroup("positive", string.Empty, false);
        
        StartCoroutine(introCoroutine());
    }
    
    void Update()
    {
    }

    void LateUpdate()
    {
        InputHandler.update(processInputState);
    }

    /// <summary>
    /// A tap counts when Navigate ends, either to None or to Scroll, so a touch that turns into a
    /// scroll still advances the dialog.
    /// </summary>
    private void processInputState(InputHandler.InputState state, InputHandler.InputState lastState)
    {
        if (state != lastState)
        {
            switch (state)
            {
                case InputHandler.InputState.Navigate:
                    onSingleTouchDown();
                    break;

                case InputHandler.InputState.Scroll:
                    if (lastState == InputHandler.InputState.Navigate)
                        onSingleTouchUp();
                    break;

                case InputHandler.InputState.None:
                    if (lastState == InputHandler.InputState.Navigate)
                        onSingleTouchUp();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Each dialog gets a new character instance, which shares the click prompt and plays the
    /// dialog's sound if one is set.
    /// </summary>
    private void launchDialog(DialogMgr.Dialog dialog, bool playAppear)
    {
        GameObject characterObj = Instantiate(CharacterPref);
        CharacterScript = characterObj.GetComponent<CharacterScript>();
        CharacterScript.Dialog = dialog;
        CharacterScript.PlayAppear = playAppear;
        CharacterScript.ClickToContinue = ClickToContinue;
        
		if (!string.IsNullOrEmpty(dialog.Sound))
		{
			SoundManager.playSound(dialog.Sound);
		}
    }
	
	private void onSingleTouchDown()
	{
	}

	private void onSingleTouchUp()
	{

        // onClick returning true ends the dialog; clearing the reference releases the wait loops
        // in introCoroutine.
        if (CharacterScript != null && CharacterScript.onClick())
        {
            CharacterScript = null;
        }
	}
	
	private IEnumerator introCoroutine()
    {
		// Only the alpha is animated; the text keeps its original RGB.
		Color longAgoTextColor = LongAgoText.color;
		LongAgoText.gameObject.SetActive(true);
		LongAgoText.color = new Color(longAgoTextColor.r, longAgoTextColor.g, longAgoTextColor.b, 0.0f);
		float progress = 0.0f;
		bool finished = false;
		while (!finished)
		{
			// Adding frame time makes each fade last about one second, and clamping at 1 makes the
			// last frame exact.
			progress += Time.deltaTime;
			if (progress >= 1.0f)
			{
				progress = 1.0f;
				finished = true;
			}
				
			LongAgoText.color = new Color(longAgoTextColor.r, longAgoTextColor.g, longAgoTextColor.b, progress);
			yield return null;
		}
		
		// wait for a while
        yield return new WaitForSeconds(1.0f);
		
		mFaderScript.startHiding(1, 2.0f);
		progress = 0.0f;
		finished = false;
		while (!finished)
		{
			progress += Time.deltaTime;
			if (progress >= 1.0f)
			{
				progress = 1.0f;
				finished = true;
			}
				
			LongAgoText.color = new Color(longAgoTextColor.r, longAgoTextColor.g, longAgoTextColor.b, 1.0f - progress);
			// Scale rises from 1 to 2 while the text fades out.
			float scale = 1.0f + (progress);
			LongAgoText.transform.localScale = new Vector3(scale, scale, scale);
			yield return null;
		}
		LongAgoText.gameObject.SetActive(false);
		
		// wait for a while
		yield return new WaitForSeconds(1.0f);
		

		launchDialog(GameScript.DialogMgr.Dialogs["intro1"], true);
        
        while (CharacterScript != null)
            yield return null;

		MusicScript.muffleDown();
		
		yield return new WaitForSeconds(1.0f);
		
		SoundManager.playSound("01_Intro_02");
		
		progress = 0.0f;
		finished = false;
		while (!finished)
		{
			// The 0.75 factor stretches this ramp to about 1.33 seconds, and the glow ends at 0.5.
			progress += Time.deltaTime * 0.75f;
			if (progress >= 1.0f)
			{
				progress = 1.0f;
				finished = true;
			}
				
			BkgMaterial.SetFloat("_GlowPower", progress * 0.5f);
			yield return null;
		}

		MusicScript.selectGroup("sadness", string.Empty, true);

		yield return new WaitForSeconds(2.0f);
		
		launchDialog(GameScript.DialogMgr.Dialogs["intro2"], true);
        
        while (CharacterScript != null)
            yield return null;

		yield return new WaitForSeconds(1.0f);

		mFaderScript.startShowing(null, 0, 1, 0.5f);
		MusicScript.muffleDown();
		// The scene changes only after the fader reports Shown.
		while (mFaderScript.State != UIFaderScript.FaderState.Shown)
			yield return null;
		SceneManager.LoadScene("mahjong");
    }
}
