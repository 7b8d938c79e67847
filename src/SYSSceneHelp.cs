// SceneJump是最终状态的场景, 比如是SCENE_TYPE_NORMAL
// ScenePlay 则是需要一个什么样的玩家自己表现过的场景
public class SYSSceneHelp : Singleton<SYSSceneHelp>
{
    /// <summary>
    /// Sorts raw SCENE_TYPE values into four categories by listing each one; any value not listed
    /// falls through to ST_NONE.
    /// </summary>
    public SceneType GetPlayerSceneType(int iLevelType)
    {
        if (iLevelType == (int)SCENE_TYPE.SCENE_TYPE_BATTLEFIELD ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_BATTLEFIELD_PVP ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_BATTLEFIELD_CLUB ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_BATTLEFIELD_LEGION)
        {
            return SceneType.ST_BATTLEFIELD;
        }

        if (iLevelType == (int)SCENE_TYPE.SCENE_TYPE_READY ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_NORMAL ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_TEA_HOUSE ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_TEA_HOUSE_INNER ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_LEGION ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_DUNGEON ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_CULTIVATE ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_PVP ||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_LEGION_COMPETENCY||
            iLevelType == (int)SCENE_TYPE.SCENE_TYPE_CANYON)
        {
            return SceneType.ST_CITY;
        }

        // Wild scenes form their own category, so IsInGameScene returns false for them.
        if (iLevelType == (int)SCENE_TYPE.SCENE_TYPE_WILD)
        {
            return SceneType.ST_WILD;
        }

        // The create-role and server-select screens count as ST_OTHER, not as game scenes.
        if (iLevelType == (int)SCENE_TYPE.SCENE_TYPE_CREATE_ROLE
            || iLevelType == (int)SCENE_TYPE.SCENE_TYPE_SELECT_SERVER)
        {
            return SceneType.ST_OTHER;
        }

        return SceneType.ST_NONE;
    }

    /// <summary>
    /// True only for the battlefield and city categories from GetPlayerSceneType.
    /// </summary>
    public bool IsInGameScene(int iLevelType)
    {
        SceneType sceneType = GetPlayerSceneType(iLevelType);
        if (sceneType == SceneType.ST_BATTLEFIELD || sceneType == SceneType.ST_CITY)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when GetPlayerSceneType gives ST_CITY.
    /// </summary>
    public bool IsInCityScene(int iLevelType)
    {
        SceneType sceneType = GetPlayerSceneType(iLevelType);
        if (sceneType == SceneType.ST_CITY)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when GetPlayerSceneType gives ST_BATTLEFIELD.
    /// </summary>
    public bool IsInBattleScene(int iLevelType)
    {
        SceneType sceneType = GetPlayerSceneType(iLevelType);
        if (sceneType == SceneType.ST_BATTLEFIELD)
        {
            return true;
        }

        return false;
    }
}
