/*
 * Feeds the Joystick event logic from the keyboard. Each update rebuilds a bit mask of held mapped
 * keys and the left stick vector from the numeric keypad, then runs the base update, whose
 * isPressed calls read that mask; the right stick is reset to zero and never set.
 */
using System.Collections.Generic;
using UnityEngine;

internal class KeyboardJoystick : Joystick
{
    /// <summary>
    /// Several keys may share a button: each keypad direction also counts as StickL, and both Plus
    /// and P give Plus. Keypad5 is not mapped.
    /// </summary>
    Dictionary<KeyCode, ButtonType> KeyMap = new Dictionary<KeyCode, ButtonType>()
    {
        { KeyCode.A, ButtonType.A },
        { KeyCode.B, ButtonType.B },
        { KeyCode.X, ButtonType.X },
        { KeyCode.Y, ButtonType.Y },
        { KeyCode.Keypad1, ButtonType.StickL },
        { KeyCode.Keypad2, ButtonType.StickL },
        { KeyCode.Keypad3, ButtonType.StickL },
        { KeyCode.Keypad4, ButtonType.StickL },
        { KeyCode.Keypad6, ButtonType.StickL },
        { KeyCode.Keypad7, ButtonType.StickL },
        { KeyCode.Keypad8, ButtonType.StickL },
        { KeyCode.Keypad9, ButtonType.StickL },
        { KeyCode.J, ButtonType.L },
        { KeyCode.K, ButtonType.R },
        { KeyCode.I, ButtonType.ZL },
        { KeyCode.O, ButtonType.ZR },
        { KeyCode.Plus, ButtonType.Plus },
        { KeyCode.P, ButtonType.Plus },
        { KeyCode.Minus, ButtonType.Minus },
        { KeyCode.LeftArrow, ButtonType.Left },
        { KeyCode.UpArrow, ButtonType.Up },
        { KeyCode.RightArrow, ButtonType.Right },
        { KeyCode.DownArrow, ButtonType.Down },
    };
    private int mPressedButtons;

    public KeyboardJoystick()
    {
    }

    public override void init()
    {
    }

    public override void update(float dt)
    {
        // Mask and sticks restart from zero every frame, so a released key simply drops out with
        // no release bookkeeping here.
        mPressedButtons = 0;
        AnalogStickL = new Vector2(0, 0);
        AnalogStickR = new Vector2(0, 0);
        foreach (var kvp in KeyMap)
        {
            if (Input.GetKey(kvp.Key))
            {
                // Bit n stands for ButtonType value n; holding A (1) and Up (14) gives 2 + 16384 =
                // 16386.
                mPressedButtons |= 1 << (int)kvp.Value;

                // Diagonals use 0.707 on both axes so their length is about 1, like the straight
                // directions. With several keypad keys held, the one enumerated last sets the
                // stick.
                switch (kvp.Key)
                {
                    case KeyCode.Keypad1:
                        AnalogStickL = new Vector2(-0.707f, -0.707f);
                        break;

                    case KeyCode.Keypad2:
                        AnalogStickL = new Vector2(0, -1);
                        break;

                    case KeyCode.Keypad3:
                        AnalogStickL = new Vector2(0.707f, -0.707f);
                        break;

                    case KeyCode.Keypad4:
                        AnalogStickL = new Vector2(-1, 0);
                        break;

                    case KeyCode.Keypad6:
                        AnalogStickL = new Vector2(1, 0);
                        break;

                    case KeyCode.Keypad7:
                        AnalogStickL = new Vector2(-0.707f, 0.707f);
                        break;

                    case KeyCode.Keypad8:
                        AnalogStickL = new Vector2(0, 1);
                        break;

                    case KeyCode.Keypad9:
                        AnalogStickL = new Vector2(0.707f, 0.707f);
                        break;
                }
            }
        }

        // Runs after the mask is built, since the base polls isPressed for every button.
        base.update(dt);
    }

    public override bool isPressed(ButtonType button)
    {
        return (mPressedButtons & (1 << (int)button)) != 0;
    }

    public override int PressedButtonsMask { get { return mPressedButtons; } }
    public override bool Enabled { get { return true; } }
}
