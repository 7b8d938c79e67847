// Stand-in for NGUI's event delivery: EventDelegate lists, UIEventListener's delegates, and
// UICamera's fall-through object. UICamera.Send is the host's way to touch an object.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        if (!list.Exists(d => d.mCallback == callback))
        {
            list.Add(new EventDelegate { mCallback = callback });
        }
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
        {
            d.mCallback();
        }
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}

public class UICamera : MonoBehaviour
{
    // Receives the events of touches that hit no widget.
    public static GameObject fallThrough;

    static List<UICamera> s_list = new List<UICamera>();

    // The camera of the first enabled UICamera.
    public static Camera mainCamera
    {
        get
        {
            UICamera uiCamera = s_list.Find(c => c);
            return uiCamera != null ? uiCamera.GetComponent<Camera>() : null;
        }
    }

    void OnEnable()
    {
        s_list.Add(this);
    }

    void OnDisable()
    {
        s_list.Remove(this);
    }

    // Stand-in only: delivers an event (OnClick, OnPress with a bool, OnDrag with a Vector2 delta,
    // ...) as a touch on `hit` would. A touch on nothing, or on an object whose collider is
    // disabled, goes to fallThrough.
    public static void Send(GameObject hit, string funcName, object obj = null)
    {
        Collider collider = hit != null ? hit.GetComponent<Collider>() : null;
        if (hit == null || (collider != null && !collider.enabled))
        {
            hit = fallThrough;
        }
        if (hit != null && hit.activeInHierarchy)
        {
            hit.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }
}
