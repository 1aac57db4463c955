using System;

/// <summary>
/// The controller button of a "ButtonEvent".
/// </summary>
public class InputButtonArgs : EventArgs
{
    public InputKey key;
}
