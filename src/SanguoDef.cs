using UnityEngine;

// Level types as the server sends them.
public enum SCENE_TYPE
{
    SCENE_TYPE_NORMAL = 1,
    SCENE_TYPE_READY,
    SCENE_TYPE_WILD,
    SCENE_TYPE_BATTLEFIELD,
    SCENE_TYPE_BATTLEFIELD_PVP,
    SCENE_TYPE_BATTLEFIELD_CLUB,
    SCENE_TYPE_BATTLEFIELD_LEGION,
    SCENE_TYPE_TEA_HOUSE,
    SCENE_TYPE_TEA_HOUSE_INNER,
    SCENE_TYPE_LEGION,
    SCENE_TYPE_DUNGEON,
    SCENE_TYPE_CULTIVATE,
    SCENE_TYPE_PVP,
    SCENE_TYPE_LEGION_COMPETENCY,
    SCENE_TYPE_CANYON,
    SCENE_TYPE_CREATE_ROLE,
    SCENE_TYPE_SELECT_SERVER,
}

// The kinds SYSSceneHelp sorts level types into.
public enum SceneType
{
    ST_NONE,
    ST_BATTLEFIELD,
    ST_CITY,
    ST_WILD,
    ST_OTHER,
}

public static class SanguoDef
{
    // Input comes from touches on a touch device, else from the mouse.
    public static bool canTouch()
    {
        return Input.touchSupported;
    }
}
