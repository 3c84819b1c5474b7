/*
 * Drives a button whose bar fills horizontally over a set duration and becomes clickable when
 * full. Child parts are looked up by name in checkInitialized, which Start and most public methods
 * call first, so those methods work even before Start. Update advances Progress while the state is
 * InProgress and not Paused, and setProgress redraws the bar and sets interactability. When an
 * EventTrigger and Animator are found, pointer events drive hover and click animations and an
 * optional hint. While hidden through show, Update and setProgress do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
 * Progress button to handle timeout callback
 */
public class ProgressButtonScript: MonoBehaviour {
	public enum ProgressState {
		Disabled,
		InProgress,
		Enabled
	};

	public enum JoystickHintType {
		None,
		Plus,
		X,
		Y,
		A,
		B,
	};
	/// <summary>
	/// Fill fraction of the bar; setProgress clamps it to 0..1 and Update caps it at 1.
	/// </summary>
	float Progress;
	Image Image;
	RawImage RawImage;
	Image JoystickHintImage;
	Image BkImage;
	Image Frame;
	Button Button;
	Text Text;
	/// <summary>
	/// While false, Update and setProgress return at once, so the bar stays frozen.
	/// </summary>
	bool Visible = true;

	ProgressState mProgressState = ProgressState.Enabled;
	/// <summary>
	/// Fill fraction gained per second; 1/10 means a full bar after 10 seconds, and Duration is its
	/// reciprocal.
	/// </summary>
	float mProgressSpeed = 1.0f / 10;
	public bool Paused;
	public Animator Animator;
	public JoystickHintType JoystickHint;
	public bool TriggerShow = true;
	public SimpleHintScript Hint;

	void Start() 
	{
		checkInitialized();

		// A call to show made before Start only records the flag, because the parts are not yet
		// found, so the hidden state is applied here after the lookup.
		if(!Visible)
		{
			show(false);
		}

		// A bar already full at start is drawn enabled; anything less leaves the button
		// non-interactable.
		setProgress(Progress, (Progress >= 1.0f));
	}

	void Update() 
	{
		if(!Visible)
		{
			return;
		}

		if(!Paused && mProgressState == ProgressState.InProgress)
		{
			// Example: with the default speed 0.1 and a 0.02 s frame, each frame adds 0.002, so an
			// empty bar fills in about 500 frames.
			Progress += Time.deltaTime * mProgressSpeed;
			
			// Overshoot on the last frame is trimmed to exactly 1 and the state switches to
			// Enabled, which stops further advancing.
			if(Progress >= 1.0f)
			{
				Progress = 1.0f;
				mProgressState = ProgressState.Enabled;
			}
			
			setProgress(Progress, mProgressState == ProgressState.Enabled);
		}
	}

	void checkInitialized() 
	{
		// Image doubles as the initialized flag, so the lookups and listener registration below
		// run only while it is still null.
		if(Image == null)
		{
			Button = transform.Find("button").GetComponent<Button>();

			// The bar's full width comes from an Image on this object, falling back to the one on
			// the "button" child; progress_image and frame use the same root-then-button search.
			Image = gameObject.GetComponent<Image>();
			if(Image == null) {
				Image = Button.GetComponent<Image>();
			}

			Transform progressImage = transform.Find("progress_image");
			if(progressImage == null) {
				progressImage = Button.transform.Find("progress_image");
			}
			RawImage = progressImage.GetComponent<RawImage>();
			BkImage = transform.Find("buttonbk").GetComponent<Image>();
			Transform textTransform = Button.transform.Find("text");
			// Text and frame are optional; when absent the fields stay null, which setText and
			// show check for.
			if(textTransform != null)
			{
				Text = textTransform.GetComponent<Text>();
			}

            Transform frameTransform = transform.Find("frame");
            if(frameTransform == null) {
                frameTransform = Button.transform.Find("frame");
            }
			if(frameTransform != null)
			{
				Frame = frameTransform.GetComponent<Image>();
			}

			Transform jhintTransform = transform.Find("joystick_hint");
			if (jhintTransform != null)
			{
				JoystickHintImage = jhintTransform.GetComponent<Image>();
				// The hint icon is visible only when a joystick is enabled and a type other than
				// None is chosen; each type loads its sprite from Resources.
				if (!Joystick.Impl.Enabled)
				{
					JoystickHintImage.enabled = false;
				}
				else
				{
					switch (JoystickHint)
					{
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

			// Every click plays the click sound through onClick, in addition to any listeners
			// added with addListener.
			Button.onClick.AddListener(onClick);

			// Animator lookup and pointer entries happen only when the button has an EventTrigger;
			// the lookup result, even null, replaces any Animator assigned in the inspector.
			EventTrigger trigger = Button.GetComponent<EventTrigger>();
			if(trigger != null)
			{
				Animator = gameObject.GetComponent<Animator>();
				if(Animator == null) {
					Animator = Button.GetComponent<Animator>();
				}

				if(Animator != null)
				{
                    if (TriggerShow)
                    {
						Animator.SetTrigger("show");
					}

					EventTrigger.Entry entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerEnter;
					entry.callback.AddListener((data) => 
					{
						// Hover and click animations play only in the Enabled state, while the
						// hint is shown or hidden in every state.
						if(mProgressState == ProgressState.Enabled)
						{
							Animator.SetBool("over", true);
						}

						if(Hint != null)
						{
							Hint.show();
						}
					});
					trigger.triggers.Add(entry);

					entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerExit;
					entry.callback.AddListener((data) => 
					{
						if(mProgressState == ProgressState.Enabled)
						{
							Animator.SetBool("over", false);
						}

						if(Hint != null)
						{
							Hint.hide();
						}
					});
					trigger.triggers.Add(entry);

					entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerClick;
					entry.callback.AddListener((data) => 
					{
						if(mProgressState == ProgressState.Enabled)
						{
							Animator.SetTrigger("click");
						}

						if(Hint != null)
						{
							Hint.hide();
						}
					});
					trigger.triggers.Add(entry);
				}
			}
		}
	}

	public void enable() 
	{
		checkInitialized();
		setProgress(1.0f, true);
	}
	
	public void setProgress(float progress, bool enable) 
	{
		if(!Visible)
		{
			return;
		}

		checkInitialized();

		Progress = Mathf.Clamp(progress, 0.0f, 1.0f);

		// Bar width and UV window use the same fraction, so the texture is cropped rather than
		// squashed: at 0.25 on a 200-unit-wide Image the bar is 50 units wide and shows the left
		// quarter of the texture.
		float width = Image.rectTransform.rect.width * progress;
		RawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		RawImage.uvRect = new Rect(0, 0, progress, 1);

		Button.interactable = enable;

		if(JoystickHintImage != null)
		{
			// A non-interactable button dims its joystick hint to half opacity.
			JoystickHintImage.color = new Color(1.0f, 1.0f, 1.0f, ((enable) ? 1.0f : 0.5f));
		}
	}

	public void setText(string text)
	{
		checkInitialized();

		if(Text != null)
		{
			Text.text = text;
		}
	}

	public void addListener(UnityEngine.Events.UnityAction onClick)
	{
		checkInitialized();

		Button.onClick.AddListener(onClick);
	}

	public void show(bool visible)
	{
		// Before initialization only the flag is stored; Start applies it after the lookup.
		if(Image != null)
		{
			Image.enabled = visible;
			RawImage.enabled = visible;

			Button.image.enabled = visible;
			if(Text != null)
			{
				Text.enabled = visible;
			}

			if(Frame != null)
			{
				Frame.enabled = visible;
			}
			if (JoystickHintImage != null)
			{
				// Showing keeps the joystick rules used in checkInitialized.
				JoystickHintImage.enabled = visible && Joystick.Impl.Enabled && JoystickHint != JoystickHintType.None;
			}
			if (BkImage != null)
			{
				BkImage.enabled = visible;
			}
		}
		
		Visible = visible;
	}

	public bool isVisible()
	{
		return Visible;
	}

	public ProgressState State
	{
		set 
		{ 
			checkInitialized();
			mProgressState = value;
			// Every state resets Progress to 0 without redrawing; an InProgress button is redrawn
			// by the next Update, and only Disabled turns interactability off here.
			switch(mProgressState)
			{
				case ProgressState.Disabled:
					Progress = 0;
					Button.interactable = false;
					break;
					
				case ProgressState.InProgress:
					Progress = 0;
					break;
					
				case ProgressState.Enabled:
					Progress = 0;
					break;
			}
			
			if(Animator != null)
			{
				// Clears any hover highlight left from before the state change.
				Animator.SetBool("over", false);
			}
		}
	}

	public float Duration
	{
		get 
		{ 
			return (1.0f / mProgressSpeed); 
		}
		set 
		{ 
			// Example: Duration = 5 sets the speed to 0.2 per second.
			mProgressSpeed = 1.0f / value;
		}
	}

	public void click() 
	{
		// Invoking onClick runs every listener, including the click sound, but only while the
		// button is interactable.
		if(Button.interactable) 
		{
			Button.onClick.Invoke();
		}
	}

	void onClick()
	{
		SoundManager.playSound("click");
	}

	public Joystick.ButtonType JoystickButton
	{
		get
		{
			// Maps the hint to the joystick button it depicts; None yields Error.
			switch(JoystickHint)
			{
			case JoystickHintType.Plus: return Joystick.ButtonType.Plus;
			case JoystickHintType.X: return Joystick.ButtonType.X;
			case JoystickHintType.Y: return Joystick.ButtonType.Y;
			case JoystickHintType.A: return Joystick.ButtonType.A;
			case JoystickHintType.B: return Joystick.ButtonType.B;
		}
		return Joystick.ButtonType.Error;
		}
	}
}
