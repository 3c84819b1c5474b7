/*
 * Shows a fading hint panel with a title, a description and an optional check mark, placed over a
 * world position and kept on screen. show and hide only change the state; Update then moves the
 * alpha each frame, fading in at 8 per second and out at 2 per second, and turns the graphics off
 * once fully faded. The check image is enabled only when both Visible and CheckVisible are true.
 * Start must run before show, because it finds the camera and child graphics.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementHintScript : MonoBehaviour
{
	/// <summary>
	/// Shown and Hidden are resting states in which Update changes nothing.
	/// </summary>
	private enum HintState
	{
		Showing,
		Shown,
		Hiding,
		Hidden,
	};
	
	private Camera Camera;
	private Image Panel;
	private Text Title;
	private Text Descr;
	/// <summary>
	/// Current opacity, held within 0..1 by Update.
	/// </summary>
	private float mAlpha;
	private Image Check;
	private HintState mState = HintState.Hidden;
	private bool mVisible = true;
	private bool mCheckVisible = true;
	public int AchievementIndex = -1;

	// Use this for initialization
	void Start ()
	{
		Camera = GameObject.Find("camera").GetComponent<Camera>();
		Panel = transform.Find("frame").GetComponent<Image>();
		Title = transform.Find("title").GetComponent<Text>();
		Descr = transform.Find("descr").GetComponent<Text>();
		Check = transform.Find("check").GetComponent<Image>();
		Visible = false;
	}

	// Update is called once per frame
	void Update ()
	{
		switch (mState)
		{
			case HintState.Showing:
				// At 8 per second a fade-in takes about 0.125 s; a 0.016 s frame adds 0.128.
				mAlpha += Time.deltaTime * 8;
				if (mAlpha >= 1)
				{
					mAlpha = 1;
					mState = HintState.Shown;
				}
				setAlpha(mAlpha);
				break;
				
			case HintState.Hiding:
				// Graphics stay enabled while transparent and are switched off only when alpha
				// reaches 0, about half a second after hide.
				mAlpha -= Time.deltaTime * 2;
				if (mAlpha <= 0)
				{
					mAlpha = 0;
					mState = HintState.Hidden;
					Visible = false;
				}
				setAlpha(mAlpha);
				break;
		}
	}
	
	public void show(string title, string descr, bool check, Vector2 worldPosition)
	{
		// Coming from Hiding, the fade reverses from its current alpha; only from Hidden does it
		// re-enable graphics and restart at 0. While Showing or Shown, only the content and
		// position change.
		if (mState == HintState.Hidden || mState == HintState.Hiding)
		{
			if (mState == HintState.Hidden)
			{
				Visible = true;
				mAlpha = 0;
				setAlpha(mAlpha);
			}
			mState = HintState.Showing;
		}
		
		setTitle(title);
		setDescr(descr);
		setPosition(worldPosition);
		CheckVisible = check;
	}
	
	public void hide()
	{
		if (mState == HintState.Shown || mState == HintState.Showing)
		{
			mState = HintState.Hiding;
		}
	}
	
	private void fitInScreen()
	{
		bool changed = false;
		Vector3 v = this.transform.position;
		// Height of the panel's top above the pivot in screen pixels. Example: height 100, offset
		// 20 and scale 1.5 give 180, so a pivot at y 950 on a 1080 screen reaches 1130 and is
		// moved down to 900.
		float y1 = (Panel.rectTransform.rect.height + Panel.transform.localPosition.y) * this.transform.localToWorldMatrix.lossyScale.y;
		float y2 = v.y + y1;
		if (y2 > Screen.height)
		{
			v.y = Screen.height - y1;
			changed = true;
		}
		
		// The panel is treated as centred horizontally on the pivot. When it is wider than the
		// screen, the right-edge clamp wins.
		float x1 = Panel.rectTransform.rect.width * this.transform.localToWorldMatrix.lossyScale.x;
		if (v.x + x1 / 2 > Screen.width)
		{
			v.x = Screen.width - x1 / 2;
			changed = true;
		}
		else if (v.x - x1 / 2 < 0)
		{
			v.x = x1 / 2;
			changed = true;
		}
		
		if (changed)
		{
			this.transform.position = v;
		}
	}
	
	public void setPosition(Vector2 worldPosition)
	{
		// Converts the world point to screen pixels, and fitInScreen then clamps the panel to the
		// screen.
		Vector2 v = Camera.WorldToScreenPoint(worldPosition);
		this.transform.position = v;
		fitInScreen();
	}
	
	public void setTitle(string title)
	{
		Title.text = title;
	}
	
	public void setDescr(string descr)
	{
		Descr.text = descr;
	}
	
	private void setAlpha(float alpha)
	{
		// Only alpha changes; each graphic keeps its RGB.
		Panel.color = new Color(Panel.color.r, Panel.color.g, Panel.color.b, alpha);
		Title.color = new Color(Title.color.r, Title.color.g, Title.color.b, alpha);
		Descr.color = new Color(Descr.color.r, Descr.color.g, Descr.color.b, alpha);
		Check.color = new Color(Check.color.r, Check.color.g, Check.color.b, alpha);
	}
	
	public bool Visible
	{
		get
		{
			return mVisible;
		}
		
		set
		{
			mVisible = value;
			Panel.enabled = mVisible;
			Title.enabled = mVisible;
			Descr.enabled = mVisible;
			Check.enabled = mVisible && mCheckVisible;
		}
	}
	
	public bool CheckVisible
	{
		get
		{
			return mCheckVisible;
		}
		
		set
		{
			mCheckVisible = value;
			Check.enabled = mVisible && mCheckVisible;
		}
	}
}
