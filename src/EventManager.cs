using System;
using System.Collections.Generic;

/// <summary>
/// Named events between the tracker, the input and the panels; safe across threads.
/// </summary>
public class EventManager
{
    private static readonly EventManager instance = new EventManager();

    private readonly Dictionary<string, EventHandler> handlerDic = new Dictionary<string, EventHandler>();

    public static EventManager GetInstance()
    {
        return instance;
    }

    public void AddListener(string name, EventHandler handler)
    {
        lock (handlerDic)
        {
            handlerDic.TryGetValue(name, out EventHandler handlers);
            handlerDic[name] = handlers + handler;
        }
    }

    public void RemoveListener(string name, EventHandler handler)
    {
        lock (handlerDic)
        {
            if (handlerDic.TryGetValue(name, out EventHandler handlers))
            {
                handlerDic[name] = handlers - handler;
            }
        }
    }

    /// <summary>
    /// Raises the event; the handlers present now are called, on the caller's thread.
    /// </summary>
    public void EventListener(string name, object sender, EventArgs args)
    {
        EventHandler handlers;
        lock (handlerDic)
        {
            handlerDic.TryGetValue(name, out handlers);
        }
        handlers?.Invoke(sender, args);
    }
}
