/*
 * Drives a fading hint panel that shows a score and up to three stars, placed at a world position
 * and kept inside the screen. show and hide only change the state; Update moves the alpha each
 * frame, fading in over about 0.125 s and out over about 0.5 s, and switches every image off once
 * the panel is fully hidden. The Visible property enables or disables all the images, while
 * setAlpha changes only their transparency. Start must run before show, because it looks up the
 * camera and the child images and starts the panel hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelHintScript : MonoBehaviour {
    public int LevelIndex = -1;

    private enum HintState {
        Showing = 0,
        Shown = 1,
        Hiding = 2,
        Hidden = 3
    }
    /// <summary>
    /// Showing and Hiding animate mAlpha each frame; Shown and Hidden leave it unchanged.
    /// </summary>
    private HintState mState = HintState.Hidden;
    private float mAlpha = 0f;

    private bool mVisible = true;
    private int mStarCount = 0;

    private Camera Camera;
    private Image Panel;
    private Text ScoreText;
    private Image[] StarShadows;
    private Image[] Stars;

    // Use this for initialization
    void Start () {
        Camera = GameObject.Find("camera").GetComponent<Camera>();
        Panel = transform.Find("frame").GetComponent<Image>();
        ScoreText = transform.Find("score").GetComponent<Text>();
        StarShadows = new Image[] {
            transform.Find("starshadow1").GetComponent<Image>(),
            transform.Find("starshadow2").GetComponent<Image>(),
            transform.Find("starshadow3").GetComponent<Image>(),
        };
        Stars = new Image[]{
            transform.Find("star1").GetComponent<Image>(),
            transform.Find("star2").GetComponent<Image>(),
            transform.Find("star3").GetComponent<Image>(),
        };
        Visible = false;
    }

    void Update()
    {
        switch (mState)
        {
            case HintState.Showing:
                // At a rate of 8 per second, a fade from 0 reaches full opacity after 0.125 s, and
                // the value is then clamped to 1.
                mAlpha += Time.deltaTime * 8.0f;
                if (mAlpha >= 1.0f)
                {
                    mAlpha = 1.0f;
                    mState = HintState.Shown;
                }
                setAlpha(mAlpha);
                break;
            case HintState.Hiding:
                mAlpha -= Time.deltaTime * 2.0f;
                if (mAlpha <= 0.0f)
                {
                    mAlpha = 0.0f;
                    mState = HintState.Hidden;
                    // Images are disabled only when the fade ends, so the panel stays drawn while
                    // it fades out.
                    Visible = false;
                }
                setAlpha(mAlpha);                
                break;
        }
    }

    public void show(int value, int max, Vector2 worldPosition)
    {
        // From Hiding, the fade reverses from the current alpha. Only from Hidden are the images
        // enabled and the alpha reset to 0. While Shown or Showing, show only updates the score
        // and the position.
        if (mState == HintState.Hidden || mState == HintState.Hiding)
        {
            if (mState == HintState.Hidden)
            {
                // Visible enables every star, so it must run before setScore, which then turns off
                // the stars above the count.
                Visible = true;
                mAlpha = 0.0f;
                setAlpha(mAlpha);
            }
            mState = HintState.Showing;
        }

        setScore(value, max);
        setPosition(worldPosition);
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

        Vector3 new_pos = transform.position;

        // The panel height plus its local y offset, scaled to screen units, is how far the panel
        // reaches above this position; if that top passes the screen top, the hint is moved down.
        float height = Panel.rectTransform.rect.height + Panel.transform.localPosition.y;
        height *= transform.localToWorldMatrix.lossyScale.y;

        float up_y = new_pos.y + height;
        if (up_y > Screen.height)
        {
            new_pos.y = Screen.height - height;
            changed = true;
        }

        // Width is scaled by the x of lossyScale, as the height by its y.
        float w = Panel.rectTransform.rect.width * transform.localToWorldMatrix.lossyScale.x;
        // Horizontally, the position is treated as the panel centre and clamped so that both
        // halves stay on screen.
        if (new_pos.x + w/2 > Screen.width)
        {
            new_pos.x = Screen.width - w/2;
            changed = true;
        }
        else if (new_pos.x - w/2 < 0)
        { 
            new_pos.x = w/2;
            changed = true;
        }

        if (changed)
        {
            transform.position = new_pos;
        }
    }

    public void setPosition(Vector2 worldPosition)
    {
        // The position is kept in screen pixels, the same units fitInScreen compares with
        // Screen.width and Screen.height.
        Vector2 screenPos = Camera.WorldToScreenPoint(worldPosition);
        transform.position = screenPos;
        fitInScreen();
    }

    public void setScore(int value, int max)
    {
        ScoreText.text = string.Format("{0}/{1}", value, max);

        // Integer division rounds down: 5 of 10 gives 15/10 = 1 star, and 10 of 10 gives 3.
        mStarCount = (value * 3)/max;

        for (int i = 1; i <= 3; i++)
        {
            // Star i is shown when i is at most the star count; the star shadows are not changed
            // here.
            Stars[i - 1].enabled = (i <= mStarCount);
        }
    }

    public bool Visible
    {
        get {
            return mVisible;
        }
        set {
            mVisible = value;
            Panel.enabled = mVisible;
            ScoreText.enabled = mVisible;
            foreach(Image shadow in StarShadows)
            {
                shadow.enabled = mVisible;
            }
            foreach (Image star in Stars)
            {
                star.enabled = mVisible;
            }
        }       
    }

    private void setAlpha(float alpha)
    {
        // Only the alpha channel changes, and each image keeps its own rgb.
        Panel.color = new Color(Panel.color.r, Panel.color.g, Panel.color.b, alpha);
        ScoreText.color = new Color(ScoreText.color.r, ScoreText.color.g, ScoreText.color.b, alpha);
        foreach (Image shadow in StarShadows)
        {
            shadow.color = new Color(shadow.color.r, shadow.color.g, shadow.color.b, alpha);
        }

        foreach (Image star in Stars)
        {
            star.color = new Color(star.color.r, star.color.g, star.color.b, alpha);
        }
    }
}
