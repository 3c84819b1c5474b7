using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen dimmer (prefab ui_fader_pref: an Image with a Button). Its alpha moves from one
/// value to another at a given speed per second; while shown, a click calls the given callback.
/// </summary>
public class UIFaderScript : MonoBehaviour
{
    public enum FaderState { Hidden, Showing, Shown, Hiding }
    public delegate void FuncFaderClicked();

    // The speed of the fade-in at Start and of startHiding().
    public float Speed = 1f;
    // Each scene starts black; with HideOnStart the fader clears at Speed from Start on.
    public bool HideOnStart = true;

    private Image mImage;
    private FuncFaderClicked mOnClick;
    private FaderState mState = FaderState.Shown;
    private float mAlpha = 1f;
    private float mTargetAlpha = 1f;
    private float mFadeSpeed;

    void Awake()
    {
        mImage = GetComponent<Image>();
        GetComponent<Button>().onClick.AddListener(handleClick);
        apply();
    }

    void Start()
    {
        if (HideOnStart) { startHiding(1f, Speed); }
    }

    void Update()
    {
        if (mState != FaderState.Showing && mState != FaderState.Hiding) { return; }
        float step = mFadeSpeed * Time.deltaTime;
        if (Mathf.Abs(mTargetAlpha - mAlpha) <= step)
        {
            mAlpha = mTargetAlpha;
            mState = (mState == FaderState.Showing) ? FaderState.Shown : FaderState.Hidden;
        }
        else
        {
            mAlpha += (mTargetAlpha > mAlpha) ? step : -step;
        }
        apply();
    }

    /// <summary>
    /// Fades from fromAlpha to toAlpha; onClick (may be null) is called for clicks until the next
    /// hide.
    /// </summary>
    public void startShowing(FuncFaderClicked onClick, float fromAlpha, float toAlpha, float speed)
    {
        mOnClick = onClick;
        fade(FaderState.Showing, fromAlpha, toAlpha, speed);
    }

    public void startHiding()
    {
        startHiding(mAlpha, Speed);
    }

    public void startHiding(float fromAlpha, float speed)
    {
        mOnClick = null;
        fade(FaderState.Hiding, fromAlpha, 0f, speed);
    }

    private void fade(FaderState state, float fromAlpha, float toAlpha, float speed)
    {
        mState = state;
        mAlpha = fromAlpha;
        mTargetAlpha = toAlpha;
        mFadeSpeed = speed;
        apply();
    }

    // A hidden fader is disabled, so it draws nothing and blocks no clicks.
    private void apply()
    {
        Color c = mImage.color;
        mImage.color = new Color(c.r, c.g, c.b, mAlpha);
        mImage.enabled = mState != FaderState.Hidden;
    }

    private void handleClick()
    {
        if ((mState == FaderState.Showing || mState == FaderState.Shown) && mOnClick != null) { mOnClick(); }
    }

    // The visible alpha (with MaxAlpha 1 also the share of full opacity, so Alpha * MaxAlpha and
    // Alpha both give the visible alpha).
    public float Alpha { get { return mAlpha; } }
    public float MaxAlpha { get { return 1f; } }
    public FaderState State { get { return mState; } }
}
