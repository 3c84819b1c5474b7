using UnityEngine;

/// <summary>
/// Pointer state machine fed by the mouse (left button), which the first touch also drives. A press
/// enters Navigate, a release goes back to None; callers may switch a press to Scroll. The callback
/// runs every frame with the new and the previous state, so a state change is a touch down or up.
/// With two touches the pointer is the centre between them, and their spread is the pinch zoom.
/// </summary>
public class InputHandler
{
    // None is both the rest and the released state; Idle and Up are its other names, so waiting
    // while Idle ends at a press and the change to Up is a release.
    public enum InputState { None, Navigate, Scroll, Idle = None, Up = None }

    public delegate void ProcessState(InputState state, InputState lastState);

    private InputState mState = InputState.None;
    private Vector2 mPosition;
    private Vector2 mPositionLast;
    private Vector2 mBeginNavigatePosition;
    private bool mFirstUpdate = true;
    private int mTouchCount;
    private float mPinchDistance;
    private float mRelativeZoom;
    private bool mSkipScrolling;
    private Camera mCamera;

    public InputHandler()
    {
        mCamera = GameObject.Find("camera").GetComponent<Camera>();
    }

    public void update(ProcessState callback)
    {
        mPosition = Input.mousePosition;
        // A finger landing or lifting moves the pointer at once: that frame is no pan and no zoom.
        mSkipScrolling = Input.touchCount != mTouchCount;
        mTouchCount = Input.touchCount;
        mRelativeZoom = 0f;
        if (mTouchCount >= 2)
        {
            Vector2 first = Input.GetTouch(0).position;
            Vector2 second = Input.GetTouch(1).position;
            mPosition = (first + second) / 2;
            float distance = (first - second).magnitude / new Vector2(Screen.width, Screen.height).magnitude;
            if (!mSkipScrolling) mRelativeZoom = distance - mPinchDistance;
            mPinchDistance = distance;
        }
        if (mFirstUpdate) { mPositionLast = mPosition; mFirstUpdate = false; }

        InputState lastState = mState;
        if (mState == InputState.None && Input.GetMouseButtonDown(0))
        {
            mState = InputState.Navigate;
            mBeginNavigatePosition = mPosition;
        }
        else if (mState != InputState.None && (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)))
        {
            mState = InputState.None;
        }
        callback(mState, lastState);
        mPositionLast = mPosition;
    }

    // Sets the state and tells the callback at once, e.g. Navigate to Scroll once a drag is long
    // enough.
    public void switchToState(InputState newState, ProcessState callback)
    {
        InputState lastState = mState;
        mState = newState;
        callback(newState, lastState);
    }

    public InputState State { get { return mState; } }
    // Screen pixels this frame, the last frame and where the press began.
    public Vector2 Position { get { return mPosition; } }
    public Vector2 PositionLast { get { return mPositionLast; } }
    public Vector2 BeginNavigatePosition { get { return mBeginNavigatePosition; } }
    // The world point under the pointer, for Physics2D hits.
    public Vector2 WorldPosition { get { return mCamera.ScreenToWorldPoint(mPosition); } }
    // Pinch zoom change this frame, as a share of the screen's diagonal; positive when the fingers
    // move apart. A mouse has none.
    public float RelativeZoom { get { return mRelativeZoom; } }
    // Set on the frame the number of touches changes, when this frame's pan delta must be ignored.
    public bool SkipScrolling { get { return mSkipScrolling; } }
}
