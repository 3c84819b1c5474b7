/*
 * Turns per-frame button samples from a subclass into press, auto-repeat and release events. A
 * subclass supplies isPressed, Enabled and the stick vectors; update steps one ButtonState per
 * button through its press cycle and calls EventFunc once for each button that changed or repeated
 * this frame, passing the current stick vectors. One instance can be shared through the static
 * Impl property.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Joystick
{
    /// <summary>
    /// Error and Count are not buttons and get no ButtonState; Count is one past the last real
    /// value (RightSR is 20), so each real button's value fits as a bit index in an int mask.
    /// </summary>
    public enum ButtonType
    {
        Error = 0,
        A,
        B,
        X,
        Y,
        StickL,
        StickR,
        L,
        R,
        ZL,
        ZR,
        Plus,
        Minus,
        Left,
        Up,
        Right,
        Down,
        LeftSL,
        LeftSR,
        RightSL,
        RightSR,
        Count,
    }

    public enum ButtonPressState
    {
        Unpressed,
        JustPressed,
        Pressed,
        JustUnpressed,
    }

    public class ButtonState
    {
        public readonly ButtonType Button;
        private float mPressProgress;
        private ButtonPressState mPressState;
        public ButtonState(ButtonType button)
        {
            Button = button;
            mPressState = ButtonPressState.Unpressed;
            mPressProgress = 0;
        }

        /// <summary>
        /// Returns true whenever the call is an event: the first press, each auto-repeat, the
        /// release and the step back to Unpressed. Held input first waits until progress, grown by
        /// dt*5, reaches 1 (about 0.2 s), then repeats each time dt*10 adds up to 1 (about 0.1 s);
        /// with dt 0.05 that is about the fourth held call after the press, then every second one.
        /// </summary>
        public bool update(float dt, bool pressed)
        {
            switch (mPressState)
            {
                case ButtonPressState.Unpressed:
                    if (pressed)
                    {
                        mPressState = ButtonPressState.JustPressed;
                        mPressProgress = 0;
                        return true;
                    }
                    break;
                case ButtonPressState.JustPressed:
                case ButtonPressState.Pressed:
                    if (pressed)
                    {
                        if (mPressState == ButtonPressState.JustPressed)
                        {
                            mPressProgress += dt * 5;
                        }
                        else
                        {
                            mPressProgress += dt * 10;
                        }
                        if (mPressProgress >= 1)
                        {
                            mPressState = ButtonPressState.Pressed;
                            mPressProgress = 0;
                            return true;
                        }
                    }
                    else
                    {
                        mPressState = ButtonPressState.JustUnpressed;
                        mPressProgress = 0;
                        return true;
                    }
                    break;
                // JustUnpressed lasts one call and ignores the input, so a key pressed again on
                // that call is seen only on the next one.
                case ButtonPressState.JustUnpressed:
                    mPressState = ButtonPressState.Unpressed;
                    mPressProgress = 0;
                    return true;
            }

            return false;
        }

        public ButtonPressState PressState { get { return mPressState; } }
    }

    /// <summary>
    /// One state per real button, Error and Count excluded; update walks them in this order, so
    /// callbacks within a frame arrive in this order too.
    /// </summary>
    private ButtonState[] mButtons =
    {
        new ButtonState(ButtonType.A),
        new ButtonState(ButtonType.B),
        new ButtonState(ButtonType.X),
        new ButtonState(ButtonType.Y),
        new ButtonState(ButtonType.StickL),
        new ButtonState(ButtonType.StickR),
        new ButtonState(ButtonType.L),
        new ButtonState(ButtonType.R),
        new ButtonState(ButtonType.ZL),
        new ButtonState(ButtonType.ZR),
        new ButtonState(ButtonType.Plus),
        new ButtonState(ButtonType.Minus),
        new ButtonState(ButtonType.Left),
        new ButtonState(ButtonType.Up),
        new ButtonState(ButtonType.Right),
        new ButtonState(ButtonType.Down),
        new ButtonState(ButtonType.LeftSL),
        new ButtonState(ButtonType.LeftSR),
        new ButtonState(ButtonType.RightSL),
        new ButtonState(ButtonType.RightSR),
    };
    private Vector2 mAnalogStickL = new Vector2(0, 0);
    private Vector2 mAnalogStickR = new Vector2(0, 0);

    public delegate void EventCallback(ButtonState button, Vector2 analogStickL, Vector2 analogStickR);
    public EventCallback EventFunc;

    private static Joystick mImpl = null;
    public static Joystick Impl
    {
        get { return mImpl; }
        set { mImpl = value; }
    }

    protected Joystick()
    {

    }

    public abstract void init();
    public virtual void update(float dt)
    {
        // A disabled joystick leaves every ButtonState untouched, so no event fires and a held
        // button keeps its state until it is enabled again.
        if (!Enabled)
        {
            return;
        }

        // Events are gathered first and dispatched afterwards, so every ButtonState has advanced
        // for this frame before the first callback runs.
        List<ButtonState> pressedButtons = new List<ButtonState>();

        foreach (var button in mButtons)
        {
            bool pressed = button.update(dt, isPressed(button.Button));
            if (pressed)
            {
                pressedButtons.Add(button);
            }
        }

        // Without a callback the states still advance, so this frame's events are dropped, not
        // queued.
        if (EventFunc != null)
        {
            foreach (var button in pressedButtons)
            {
                EventFunc.Invoke(button, mAnalogStickL, mAnalogStickR);
            }
        }
    }
    public abstract bool isPressed(ButtonType button);

    public Vector2 AnalogStickL
    {
        get { return mAnalogStickL; }
        set { mAnalogStickL = value; }
    }

    public Vector2 AnalogStickR
    {
        get { return mAnalogStickR; }
        set { mAnalogStickR = value; }
    }

    public abstract int PressedButtonsMask { get; }
    public abstract bool Enabled { get; }
}
