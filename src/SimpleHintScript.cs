/*
 * Fades a panel and its "text" child in and out as a hover hint. show and hide only change the
 * state, and Update moves the alpha: 8 per second in (1/8 s to full) and 2 per second out (half a
 * second). Once the fade-out ends, Update deactivates the whole object, and Start hides it right
 * away.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleHintScript : MonoBehaviour {
	private enum HintState {
		Showing,
		Shown,
		Hiding,
		Hidden,
	};

	private HintState mState = HintState.Hidden;
	private float mAlpha;
	private bool mVisible = true;

	private Image Panel;
	private Text Text;

	public string LocKey = string.Empty;
	private GameScript GameScript;

	void Start () {
		GameObject game = GameObject.Find("game");
		if (game != null) {
			GameScript = game.GetComponent<GameScript>();
		}

		Panel = GetComponent<Image>();
		Text = transform.Find("text").GetComponent<Text>();
		Visible = false;
	}
	
	void Update () {
		if (mState == HintState.Showing) {
			mAlpha += Time.deltaTime * 8.0f;
			if (mAlpha >= 1.0f) {
				mAlpha = 1.0f;
				mState = HintState.Shown;
			}
			setAlpha(mAlpha);
		}
		else if (mState == HintState.Hiding) {
			mAlpha -= Time.deltaTime * 2.0f;
			if (mAlpha <= 0.0f) {
				mAlpha = 0.0f;
				mState = HintState.Hidden;
				Visible = false;
			}
			setAlpha(mAlpha);
		}
	}

	public void show() {
		if (mState == HintState.Hidden || mState == HintState.Hiding) {
			// From Hiding the fade reverses from the current alpha. Only from Hidden is the text
			// reloaded from LocKey, the object activated and the alpha reset to 0.
			if (mState == HintState.Hidden) {
				// An empty LocKey or a missing "game" object leaves the text as it was set in the
				// scene.
				if (GameScript != null && !string.IsNullOrEmpty(LocKey)) {
					Text.text = GameScript.Localization.getString(LocKey);
				}
				Visible = true;
				mAlpha = 0.0f;
				setAlpha(mAlpha);
			}

			mState = HintState.Showing;
		}
	}

	public void hide() {
		if (mState == HintState.Shown || mState == HintState.Showing) {
			mState = HintState.Hiding;
		}
	}

	private void setAlpha(float alpha) {
		Panel.color = new Color(Panel.color.r, Panel.color.g, Panel.color.b, alpha);
		Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, alpha);
	}

	/// <summary>
	/// Setting this activates or deactivates the game object, which also stops Update while the
	/// hint is hidden.
	/// </summary>
	public bool Visible {
		get {
			return mVisible;
		}
		set {
			mVisible = value;
			gameObject.SetActive(mVisible);
		}
	}
}
