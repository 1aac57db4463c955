using UnityEngine;

/// <summary>
/// Log helper: each line goes through Debug.Log, tagged with the sender's type.
/// </summary>
public static class PiLog
{
    /// <summary>
    /// info log; sender may be null
    /// </summary>
    public static void i(object sender, string text)
    {
        Debug.Log("[" + (sender == null ? "null" : sender.GetType().Name) + "] " + text);
    }
}
