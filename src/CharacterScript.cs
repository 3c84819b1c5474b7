/*
 * Plays one speaker's dialog: a portrait and speech bubble on the left or right, one localized
 * speech per click, then removal after the last speech. Start picks the side from the character
 * sprite name, creates a matching comment text under the Canvas and destroys the unused left and
 * right children. State gates input, because onClick acts only in Stay, which the appear, beat and
 * disappear coroutines leave and then restore. A MahjongScript on the camera, when present,
 * supplies GameScript and the click-to-continue hint; otherwise GameScript comes from the "game"
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CharacterScript : MonoBehaviour
{
	public enum CharacterState
	{
		Appear,
		Beat,
		Stay,
		Disappear,
		Hidden,
	};

	private SpriteRenderer SpriteRenderer;
	private MahjongScript MahjongScript;
	public ClickToContinueScript ClickToContinue;
	private GameScript GameScript;
	private GameObject CommentObject;
	private Text CommentText;
	private Animator DialogAnimator;
	private SpriteRenderer DialogSpriteRenderer;
	private GameObject Character;
	private Animator CharacterAnimator;
	public DialogMgr.Dialog Dialog;
	/// <summary>
	/// Index into Dialog.Speeches, starting at 0.
	/// </summary>
	private int CurrentSpeech;
	public bool Before;
	public bool PlayAppear = true;
	public CharacterState State = CharacterState.Stay;
	public bool mLeft;

	// Use this for initialization
	void Start ()
	{
		GameObject camera = GameObject.Find("camera");
		MahjongScript = camera.GetComponent<MahjongScript>();
		if (MahjongScript != null)
		{
			GameScript = MahjongScript.GameScript;
			if (ClickToContinue == null)
			{
				ClickToContinue = MahjongScript.MahjongUI.ClickToContinue;
			}
		}
		else
		{
			GameScript = GameObject.Find("game").GetComponent<GameScript>();
		}

		Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();

		// Only these two sprite names put the speaker on the left; any other value, null included,
		// puts it on the right.
		mLeft = (Dialog.Character == "00_character_dialog_02" || Dialog.Character == "00_character_dialog_04");
		Object commentPrefab = Resources.Load(mLeft ? "prefabs/ui/comment_left_pref" : "prefabs/ui/comment_right_pref", typeof(GameObject));
		CommentObject = (GameObject) Object.Instantiate(commentPrefab);
		CommentObject.transform.SetParent(canvas.transform, false);
		CommentText = CommentObject.GetComponent<Text>();
		// The text is filled now but stays hidden until appearCoroutine enables it 0.85 s later.
		updateText();
		CommentText.enabled = false;

		GameObject dialogLeft = transform.Find("dialog_left").gameObject;
		GameObject dialogRight = transform.Find("dialog_right").gameObject;
		
		if (mLeft)
		{
			Transform dialogObj = dialogLeft.transform.Find("obj");
			DialogAnimator = dialogObj.GetComponent<Animator>();
			DialogSpriteRenderer = dialogObj.Find("dialog").GetComponent<SpriteRenderer>();
			// After this, only one dialog child and one character child remain.
			Destroy(dialogRight);
		}
		else
		{
			Transform dialogObj = dialogRight.transform.Find("obj");
			DialogAnimator = dialogObj.GetComponent<Animator>();
			DialogSpriteRenderer = dialogObj.Find("dialog").GetComponent<SpriteRenderer>();
			Destroy(dialogLeft);
		}

		GameObject characterLeft = transform.Find("character_left").gameObject;
		GameObject characterRight = transform.Find("character_right").gameObject;
		
		if (mLeft)
		{
			Character = characterLeft;
			CharacterAnimator = Character.transform.Find("obj").GetComponent<Animator>();
			Destroy(characterRight);
		}
		else
		{
			Character = characterRight;
			CharacterAnimator = Character.transform.Find("obj").GetComponent<Animator>();
			Destroy(characterLeft);
		}

		// load and apply character image
		if (!string.IsNullOrEmpty(Dialog.Character))
		{
			Sprite sprite = Resources.Load("gfx/character/" + Dialog.Character, typeof(Sprite)) as Sprite;
			if (sprite != null)
			{
				SpriteRenderer spriteRenderer = Character.transform.Find("obj").Find("character").GetComponent<SpriteRenderer>();
				spriteRenderer.sprite = sprite;
			}
		}

		PlayAppear = true;  // always play appear animation

		if (PlayAppear)
		{
			StartCoroutine(appearCoroutine());
		}
		else
		{
			CharacterAnimator.SetTrigger("instant");
			DialogAnimator.SetTrigger("instant");
			State = CharacterState.Stay;
		}
		
		if (MahjongScript != null)
		{
			MahjongScript.MahjongUI.bringFaderToFront();
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}
	
	public IEnumerator appearCoroutine()
	{
		State = CharacterState.Appear;
		
		CharacterAnimator.SetTrigger("appear");
		// The bubble starts 0.1 s after the character, and the text and hint appear 0.75 s later.
		// onClick is ignored during those 0.85 s because State is Appear.
		yield return new WaitForSeconds(0.1f);
		DialogAnimator.SetTrigger("appear");

		yield return new WaitForSeconds(0.75f);
		CommentText.enabled = true;
		if (ClickToContinue != null)
		{
			ClickToContinue.show(true);
		}
		
		State = CharacterState.Stay;
	}
	
	public IEnumerator disappearCoroutine()
	{
		State = CharacterState.Disappear;
		if (ClickToContinue != null)
		{
			ClickToContinue.show(false);
		}
		CharacterAnimator.SetTrigger("disappear");
		
		bool finished = false;
		float progress = 1;
		while (!finished)
		{
			// Text and bubble alpha fall from 1 to 0 at 2 per second, about half a second, while
			// the character runs its own disappear trigger.
			progress -= Time.deltaTime * 2;
			if (progress <= 0)
			{
				progress = 0;
				finished = true;
			}
			
			CommentText.color = new Color(CommentText.color.r, CommentText.color.g, CommentText.color.b, progress);
			DialogSpriteRenderer.color = new Color(DialogSpriteRenderer.color.r, DialogSpriteRenderer.color.g, DialogSpriteRenderer.color.b, progress);
			
			yield return null;
		}
		
		// Destroy takes effect at the end of the frame, so the State assignment below still runs.
		Destroy(CommentObject);
		Destroy(this.gameObject);
		State = CharacterState.Hidden;
	}
	
	public IEnumerator beatCoroutine()
	{
		State = CharacterState.Beat;
		
		// The base scale is captured once. The beat adds sin(progress·π)·0.1, which peaks at 0.1
		// when progress is 0.5 and returns to exactly the base at 1, after 0.25 s.
		Vector3 scale = Character.transform.localScale;
		float scaleinc = 0.1f;
		
		float progress = 0;
		bool finished = false;
		while (!finished)
		{
			progress += Time.deltaTime * 4;
			if (progress >= 1)
			{
				progress = 1;
				finished = true;
			}
			
			float sf = Mathf.Sin(progress * Mathf.PI);
			// A negative x marks a mirrored sprite, so the increase is subtracted to grow its
			// magnitude without unmirroring it; for example, -1 becomes -1.1 at the peak.
			Character.transform.localScale
				= new Vector3(scale.x > 0 ? scale.x + sf * scaleinc : scale.x - sf * scaleinc,
				              scale.y + sf * scaleinc, scale.z + sf * scaleinc);
			
			yield return null;
		}
		
		State = CharacterState.Stay;
	}
	
	public bool onClick()
	{
		if (State != CharacterState.Stay)
		{
			return false;
		}
		
		// Returns true only when the dialog ends. An empty list also ends here, since 0 >= -1.
		if (CurrentSpeech >= Dialog.Speeches.Count - 1)
		{
			StartCoroutine(disappearCoroutine());
			return true;
		}
		
		CurrentSpeech++;
		updateText();
		StartCoroutine(beatCoroutine());
		
		return false;
	}
	
	private void updateText()
	{
		// Guards against an empty speech list.
		if (CurrentSpeech < Dialog.Speeches.Count)
		{
			CommentText.text = GameScript.Localization.getString(Dialog.Speeches[CurrentSpeech]);
		}
	}
	
	public bool Left
	{
		set
		{
			// Start recomputes mLeft from Dialog.Character, so a value set before Start is
			// overwritten.
			mLeft = value;
		}
	}
}
