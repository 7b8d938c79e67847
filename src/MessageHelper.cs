using System;
using System.Collections.Generic;

/// <summary>
/// Names of the messages that the client's systems broadcast to each other.
/// </summary>
public enum MessageName
{
    MN_RELOAD_LOGIN_VIEW,
    MN_SELECT_SERVER,
    MN_NOTIFY_UPDATE_UAB,
    MN_NOTIFY_LOGIN_FAIL,
    MN_Budui_Refresh,
    MN_LongPress,
    MN_Pressed,
    MN_DragStart,
    MN_Drag,
    MN_DragOver,
    MN_Double_Click,
}

/// <summary>
/// Message bus: listeners are kept per message name, and Broadcast calls every listener whose
/// argument type matches the one sent.
/// </summary>
public static class MessageHelper
{
    static Dictionary<MessageName, List<Delegate>> m_listeners = new Dictionary<MessageName, List<Delegate>>();

    public static void AddListener(MessageName name, Action listener)
    {
        Add(name, listener);
    }

    public static void AddListener<T>(MessageName name, Action<T> listener)
    {
        Add(name, listener);
    }

    public static void RemoveListener(MessageName name, Action listener)
    {
        Remove(name, listener);
    }

    public static void RemoveListener<T>(MessageName name, Action<T> listener)
    {
        Remove(name, listener);
    }

    public static void Broadcast(MessageName name)
    {
        foreach (Delegate d in Listeners(name))
        {
            Action action = d as Action;
            if (action != null)
            {
                action();
            }
        }
    }

    public static void Broadcast<T>(MessageName name, T arg)
    {
        foreach (Delegate d in Listeners(name))
        {
            Action<T> action = d as Action<T>;
            if (action != null)
            {
                action(arg);
            }
        }
    }

    static void Add(MessageName name, Delegate listener)
    {
        List<Delegate> list;
        if (!m_listeners.TryGetValue(name, out list))
        {
            list = new List<Delegate>();
            m_listeners[name] = list;
        }
        list.Add(listener);
    }

    static void Remove(MessageName name, Delegate listener)
    {
        List<Delegate> list;
        if (m_listeners.TryGetValue(name, out list))
        {
            list.Remove(listener);
        }
    }

    // A copy, so a listener may add or remove listeners while the message is delivered.
    static List<Delegate> Listeners(MessageName name)
    {
        List<Delegate> list;
        return m_listeners.TryGetValue(name, out list) ? new List<Delegate>(list) : new List<Delegate>();
    }
}
