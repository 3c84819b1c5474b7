/*
 * Wraps a required "button" child together with optional frame, background, text and joystick-hint
 * images, so one component can show, hide, tint, fade and click them together. checkInitialized
 * looks up every child part once and wires the listeners. Start, setText, addListener and
 * setVisible call it first, so those can run before Start. setButtonSprite, setEnabled, setAplha
 * and click expect the lookup to have happened already. Hover and click animation and the optional
 * SimpleHintScript run through an EventTrigger on the button, while the click sound runs through
 * the Button's own onClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SimpleButtonScript : MonoBehaviour {
	public enum JoystickHintType {
		None,
		Plus,
		X,
		Y,
		A,
		B,
	};

	private Image Image;
	private Image FrameImage;
	private Image JoystickHintImage;
	private Image BkImage;
	private Button Button;
	private Image ButtonImage;
	private Text Text;
	public Animator Animator;

	public JoystickHintType JoystickHint;

	public SimpleHintScript Hint;

	/// <summary>
	/// When true, the Animator gets a "show" trigger once, during initialization.
	/// </summary>
	public bool TriggerShow = true;
	public bool ClickSoundOn = true;

	void Start () {
		checkInitialized();
	}

	private void checkInitialized() {
		// Button doubles as the initialized flag: everything below runs only while it is null, so
		// repeated calls add no duplicate listeners or trigger entries.
		if (Button == null) {
			// The "button" child is required, and without it this throws. The frame, buttonbk,
			// joystick_hint and text children are optional, and their fields stay null when
			// absent.
			Button = transform.Find("button").GetComponent<Button>();
			ButtonImage = Button.GetComponent<Image>();
			Image = transform.gameObject.GetComponent<Image>();
			Transform frameTransform = transform.Find("frame");
			if (frameTransform != null) {
				FrameImage = frameTransform.GetComponent<Image>();
			}
			Transform bkTransform = transform.Find("buttonbk");
			if (bkTransform != null) {
				BkImage = bkTransform.GetComponent<Image>();
			}
			Transform joystickHintTransform = transform.Find("joystick_hint");
			if (joystickHintTransform != null) {
				JoystickHintImage = joystickHintTransform.GetComponent<Image>();
				// The hint image is hidden when joystick input is off or the hint is None;
				// otherwise its sprite is picked from JoystickHint. setVisible applies the same
				// rule again later.
				if (!Joystick.Impl.Enabled) {
					JoystickHintImage.enabled = false;
				}
				else {
					switch (JoystickHint) {
					case JoystickHintType.None:
						JoystickHintImage.enabled = false;
						break;
					case JoystickHintType.Plus:
						JoystickHintImage.sprite = Resources.Load("gfx/ui/joystick-plus", typeof(Sprite)) as Sprite;
						break;
					case JoystickHintType.X:
						JoystickHintImage.sprite = Resources.Load("gfx/ui/close", typeof(Sprite)) as Sprite;
						break;
					case JoystickHintType.Y:
						JoystickHintImage.sprite = Resources.Load("gfx/ui/joystick-y", typeof(Sprite)) as Sprite;
						break;
					case JoystickHintType.A:
						JoystickHintImage.sprite = Resources.Load("gfx/ui/joystick-a", typeof(Sprite)) as Sprite;
						break;
					case JoystickHintType.B:
						JoystickHintImage.sprite = Resources.Load("gfx/ui/joystick-b", typeof(Sprite)) as Sprite;
						break;
					}
				}
			}
			Transform textTransform = Button.transform.Find("text");
			if (textTransform != null) {
				Text = textTransform.GetComponent<Text>();
			}
			// The click-sound listener is added here, before any listener from addListener,
			// because addListener calls this method first.
			Button.onClick.AddListener(onClick);
			EventTrigger trigger = Button.GetComponent<EventTrigger>();
			if (trigger != null) {
				// An Animator on this object wins over one on the button, and either replaces
				// whatever was assigned to the public field. With no Animator found, no trigger
				// entries are added, so hovering neither animates nor shows the hint.
				Animator = gameObject.GetComponent<Animator>();
				if (Animator == null) {
					Animator = Button.GetComponent<Animator>();
				}
				if (Animator != null) {					
					if (TriggerShow) {
						Animator.SetTrigger("show");
					}
					
					// Pointer enter sets the "over" bool and shows the hint, and pointer exit
					// clears it and hides the hint. A pointer click fires the "click" trigger and
					// also hides the hint.
					EventTrigger.Entry entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerEnter;
					entry.callback.AddListener((data) =>
					                           {
						Animator.SetBool("over", true);
						if (Hint != null) {
							Hint.show();
						}
					});
					
					trigger.triggers.Add(entry);
					
					entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerExit;
					entry.callback.AddListener((data) =>
					                           {
						Animator.SetBool("over", false);
						if (Hint != null) {
							Hint.hide();
						}
					});
					
					trigger.triggers.Add(entry);
					
					entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerClick;
					entry.callback.AddListener((data) =>
					                           {
						Animator.SetTrigger("click");
						if (Hint != null) {
							Hint.hide();
						}
					});
					
					trigger.triggers.Add(entry);
				}
			}
		}
	}
	
	void Update () {
	
	}

	public void setButtonSprite(Sprite sprite) {
		this.ButtonImage.sprite = sprite;
	}

	/// <summary>
	/// Text stays null when the button has no "text" child, and then this call does nothing.
	/// </summary>
	public void setText(string text) {
		checkInitialized();

		if (Text != null) {
			Text.text = text;
		}
	}

	public void addListener(UnityEngine.Events.UnityAction onClick) {
		checkInitialized();

		Button.onClick.AddListener(onClick);
	}

	/// <summary>
	/// Sets the button up first, so it also works before Start.
	/// </summary>
	public void setVisible(bool visible) {
		checkInitialized();
		if (Image != null) {
			Image.enabled = visible;
		}
		if (Button != null) {
			Button.interactable = visible;
			Button.image.enabled = visible;
		}

		Transform imageTransform = Button.transform.Find("image");
		if (imageTransform != null) {
			imageTransform.GetComponent<Image>().enabled = visible;
		}

		if (Text != null) {
			Text.enabled = visible;
		}

		if (FrameImage != null) {
			FrameImage.enabled = visible;
		}

		if (JoystickHintImage != null) {
			JoystickHintImage.enabled = visible && Joystick.Impl.Enabled && JoystickHint != JoystickHintType.None;
		}

		if (BkImage != null) {
			BkImage.enabled = visible;
		}
	}

	/// <summary>
	/// Disabling tints only the root Image to half brightness (0.5 per channel), and enabling
	/// restores white. The other images keep their colors.
	/// </summary>
	public void setEnabled (bool enabled) {
		Button button = transform.Find("button").GetComponent<Button>();
		button.interactable = enabled;

		if (enabled) {
			Image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		else {
			Image.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		}
	}

	/// <summary>
	/// Only the alpha channel changes and each color keeps its RGB. The Button image and the
	/// joystick hint image are not faded.
	/// </summary>
	public void setAplha(float alpha) {
		Image.color = new Color(Image.color.r, Image.color.g, Image.color.b, alpha);
		if (FrameImage != null) {
			FrameImage.color = new Color(FrameImage.color.r, FrameImage.color.g, FrameImage.color.b, alpha);
		}
		if (Text != null) {
			Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, alpha);
		}
		if (BkImage != null) {
			BkImage.color = new Color(BkImage.color.r, BkImage.color.g, BkImage.color.b, alpha);
		}
	}

	/// <summary>
	/// The onClick listeners (the sound plus anything from addListener) run only while the button
	/// is interactable, so a hidden or disabled button ignores this call. The EventTrigger click
	/// animation is not fired on this path.
	/// </summary>
	public void click() {
		if (Button.interactable) {
			Button.onClick.Invoke();
		}
	}

	private void onClick() {
		if (ClickSoundOn) {
			SoundManager.playSound("click");
		}
	}

	public Joystick.ButtonType JoystickButton {
		get {
			switch (JoystickHint) {
				case JoystickHintType.Plus: return Joystick.ButtonType.Plus;
				case JoystickHintType.X: return Joystick.ButtonType.X;
				case JoystickHintType.Y: return Joystick.ButtonType.Y;
				case JoystickHintType.A: return Joystick.ButtonType.A;
				case JoystickHintType.B: return Joystick.ButtonType.B;
			}
			// A None hint maps to ButtonType.Error.
			return Joystick.ButtonType.Error;
		}
	}
}
