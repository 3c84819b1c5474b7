/*
 * Fades a Text in, holds it, then fades it out, driven each frame by a four-state machine. State
 * starts at Showing, the enum's first value, so the text fades in as soon as the component runs.
 * forceShow restarts the cycle and trySkip ends the hold early.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleCommentScript : MonoBehaviour {
	public enum CommentState {
		Showing,
		Shown,
		Hiding,
		Hidden,
	};

	private Text Text;

	private CommentState State;
	private float Alpha;

	public float ShownDuration = 5.0f;

	void Start () {
		Text = GetComponent<Text>();
		updateAlpha();
	}
	
	void Update () {
		if (State == CommentState.Showing) {
			Alpha += Time.deltaTime;
			if (Alpha >= 1.0f) {
				Alpha = 1.0f;
				State = CommentState.Shown;
			}

			updateAlpha();

			// Once the text is fully shown, Alpha is reset to 0 and reused as the hold timer, so
			// the text stays opaque for ShownDuration seconds (5 by default) before it fades.
			if (State == CommentState.Shown) {
				Alpha = 0.0f;
			}
		}
		else if (State == CommentState.Hiding) {
			Alpha -= Time.deltaTime;
			if (Alpha <= 0.0f) {
				Alpha = 0.0f;
				State = CommentState.Hidden;
			}

			updateAlpha();
		}
		else if (State == CommentState.Shown) {
			Alpha += Time.deltaTime;
			if (Alpha >= ShownDuration) {
				// Alpha goes back to 1 so that Hiding fades down from full opacity over one
				// second.
				Alpha = 1.0f;
				State = CommentState.Hiding;
			}
		}
	}

	public void forceShow() {
		Alpha = 0.0f;
		State = CommentState.Showing;
	}

	public void setText(string text) {
		if (Text == null) {
			GetComponent<Text>().text = text;
		}
			else {
			Text.text = text;
		}
	}

	private void updateAlpha() {
		if (Text != null) {
			Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, Alpha);
		}
	}

	public bool Hidden {
		get {
			return State == CommentState.Hidden;
		}
	}

	public bool HiddenOrHiding {
		get {
			return State == CommentState.Hidden || State == CommentState.Hiding;
		}
	}

	public void trySkip() {
		if (State == CommentState.Shown) {
			Alpha = 1.0f;
			State = CommentState.Hiding;
		}
	}
}
