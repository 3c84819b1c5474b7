/*
 * Gives a Joystick that never reports input: disabled, every button unpressed, mask zero, and an
 * update that skips the base polling.
 */
using UnityEngine;

internal class NoneJoystick : Joystick
{
    public NoneJoystick()
    {
    }

    public override void init()
    {
    }

    public override void update(float dt)
    {
    }

    public override bool Enabled
    {
        get { return false; }
    }

    public override int PressedButtonsMask { get { return 0; } }

    public override bool isPressed(ButtonType button)
    {
        return false;
    }
}
