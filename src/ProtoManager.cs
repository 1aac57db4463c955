using System;
using System.Collections.Generic;

/// <summary>
/// Hands each reply of the local service to the delegate registered for its message.
/// </summary>
public class ProtoManager
{
    public static ProtoManager Instance { get; } = new ProtoManager();

    private readonly Dictionary<string, Action<Parameter>> delegateDic = new Dictionary<string, Action<Parameter>>();

    public void AddDelegateToDic(string message, Action<Parameter> action)
    {
        lock (delegateDic)
        {
            delegateDic[message] = action;
        }
    }

    public void RemoveDelegateToDic(string message)
    {
        lock (delegateDic)
        {
            delegateDic.Remove(message);
        }
    }

    /// <summary>
    /// Runs on the socket's reader thread, as does the delegate it calls.
    /// </summary>
    public void Receive(ProtoClass proto)
    {
        Action<Parameter> action;
        lock (delegateDic)
        {
            delegateDic.TryGetValue(proto.message, out action);
        }
        action?.Invoke(proto.parameter);
    }
}
