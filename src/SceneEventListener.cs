/*
 * Forwards NGUI input that falls through to the scene. Start makes this object
 * UICamera.fallThrough. Once ScriptMgr reports itself initialized, each input callback calls the
 * Lua function TouchSceneObject with its own event code and broadcasts a matching message. OnPress
 * also records whether the scene itself is pressed, which isUiTouch uses.
 */
using UnityEngine;


public class SceneEventListener: MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all listeners and read by isUiTouch without an instance.
    /// </summary>
    private static bool TouchScene = false;

    public static bool isUiTouch
    {
        get
        {
            // True while a touch (on touch devices) or the left mouse button (elsewhere) is down
            // and the scene is not the thing being pressed.
            if (SanguoDef.canTouch())
                return Input.touchCount > 0 && !TouchScene;
            else
                return Input.GetMouseButton(0) && !TouchScene;
        }
    }

    void Start()
    {
        UICamera.fallThrough = gameObject;
    }

	void OnClick()
	{
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 200);
        MessageHelper.Broadcast(MessageName.MN_Budui_Refresh);
	}


	void OnLongPress()
	{
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 202);
        MessageHelper.Broadcast(MessageName.MN_LongPress);
    }

    void OnPress(bool isPressed)
    {
        if (Shield())
        {
            return;
        }
        // Set before the Lua call and the broadcast, so handlers already see the new state through
        // isUiTouch.
        TouchScene = isPressed;
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 201, isPressed);
        MessageHelper.Broadcast<bool>(MessageName.MN_Pressed, isPressed);
    }

    void OnDragStart()
    {
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 204);
        MessageHelper.Broadcast(MessageName.MN_DragStart);
    }

    void OnDrag(Vector2 delta)
    {
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 203);
        MessageHelper.Broadcast<Vector2>(MessageName.MN_Drag, delta);
    }

    void OnDragEnd()
    {
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 205);
        MessageHelper.Broadcast(MessageName.MN_DragOver);
    }

    void OnDoubleClick()
    {
        if (Shield())
        {
            return;
        }
        Singleton<ScriptMgr>.Instance().CallLua("TouchSceneObject", 208);
        MessageHelper.Broadcast(MessageName.MN_Double_Click);
    }

    private bool Shield()
    {
        // Input is ignored until the script manager is initialized; while it is ignored,
        // TouchScene is not updated either.
        return !Singleton<ScriptMgr>.Instance().initialized;
    }
}
