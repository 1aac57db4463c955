/// <summary>
/// controller buttons
/// </summary>
public enum InputKey
{
    A,
    B,
}
