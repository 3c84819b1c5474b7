using UnityEngine;

/// <summary>
/// Base of every dialog: holds the dialog's panel and fades it in and out through the scene's
/// UIAffector on "camera".
/// </summary>
public class UIWindow
{
    public delegate void FuncOnHide(bool successfully);

    // A field, not an event, so subclasses can invoke it.
    public FuncOnHide OnHide;

    private GameObject mCurrentPanel;
    private UIWindow mOverlap;

    /// <summary>
    /// Starts a fade of the panel; a fade-out with allowDestroy destroys the panel at its end, one
    /// without it only deactivates the panel.
    /// </summary>
    protected proc.AppearLerp applyAppear(bool appear = true, bool allowDestroy = false)
    {
        UIAffector affector = GameObject.Find("camera").GetComponent<UIAffector>();
        return affector.appearWindow(mCurrentPanel, appear, allowDestroy);
    }

    /// <summary>
    /// Tells the listeners, fades the panel out and destroys it. A window already hidden is left
    /// alone, so a second call does nothing.
    /// </summary>
    public void hide(bool successfully = false)
    {
        if (mCurrentPanel == null) { return; }
        if (OnHide != null) { OnHide(successfully); }
        applyAppear(false, true);
        // Cleared so a later show builds a new panel.
        mCurrentPanel = null;
    }

    public GameObject CurrentPanel { get { return mCurrentPanel; } set { mCurrentPanel = value; } }

    // A child dialog stacked on this one; fader clicks close the innermost.
    public UIWindow Overlap { get { return mOverlap; } set { mOverlap = value; } }

    // The scale of a shown window.
    public static float GlobalScale { get { return 1f; } }
}
