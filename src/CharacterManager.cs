/*
 * A singleton registry mapping GUIDs to pooled Character components. Initialize creates a named
 * pool whose spawn, despawn and create callbacks make sure each object has a Character and set its
 * visibility. CreateCharacter spawns and registers an object, DeleteCharacter despawns and
 * unregisters it, and SetCharacterAttributes drives the Character's target sequence. Clear empties
 * the registry and deletes the pool.
 */
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable

public class CharacterManager : Singleton<CharacterManager>
{
    const string POOL_NAME = "CharacterPool";

    Dictionary<long, Character> _characters = new Dictionary<long, Character>();

    #region method

    public void Initialize(string strPath, string strRes, int iPreloadAmount, int iLimitAmount)
    {
        // The boolean option is true only when a nonzero limit amount is given.
        XEngine.PoolManager.Instance().Create(POOL_NAME, strPath, strRes, new XEngine.PoolOption(iPreloadAmount, iLimitAmount, iLimitAmount != 0
            , (p) => { //取出
                // Objects taken out are made visible; objects put back or newly created are
                // hidden.
                var com = p.GetComponent<Character>();
                (com == null ? p.AddComponent<Character>() : com).SetVisible(true);
            }
            , (p) => {//放入
                p.GetComponent<Character>().SetVisible(false);
            }
            , (p) => {//创建
                var com = p.GetComponent<Character>();
                (com == null ? p.AddComponent<Character>() : com).SetVisible(false);
            }), false);
    }

    public GameObject CreateCharacter(long iGUID)
    {
        if (_characters.ContainsKey(iGUID))
        {
            // A GUID already in use gives null, just as a failed spawn does.
            return null;
        }
        var go = XEngine.PoolManager.Instance().Spawn(POOL_NAME,Vector3.zero,Quaternion.identity, null);
        if (go == null)
        {
            return null;
        }

        var com = go.GetComponent<Character>();
        _characters.Add(iGUID, com == null ? go.AddComponent<Character>() : com);
        return go;
    }

    public void DeleteCharacter(long iGUID)
    {
        if (!_characters.ContainsKey(iGUID))
        {
            return;
        }
        // Despawns before removing the key, while the registry still holds the component.
        XEngine.PoolManager.Instance().Despawn(POOL_NAME, _characters[iGUID].gameObject);
        _characters.Remove(iGUID);
    }

    public Character GetCharacter(long iGUID)
    {
        return _characters.ContainsKey(iGUID) ? _characters[iGUID] : null;
    }

    public void SetCharacterVisible(long iGUID, bool bVisible)
    {
        if (!_characters.ContainsKey(iGUID))
        {
            return;
        }
        _characters[iGUID].SetVisible(bVisible);
    }


    public void SetCharacterAttributes(long iGUID, int iSrcCityId, int iTarCityId, List<int> paths, int iTimeStart, int iTimeCur, int iTimeEnd, Color color, int iAction,Vector3 pos,float fScale)
    {
		if (!_characters.ContainsKey(iGUID))
		{
			return;
		}
		var com = _characters[iGUID];
        // Times are passed as current, start, end to match SetAttributes' parameter order.
        com.SetAttributes(iGUID, color, iTimeCur, iTimeStart, iTimeEnd, iAction,pos, fScale);
        com.BeginTarget();
        // The path list must contain the city ids in walking order; fewer than two ids give no
        // route.
        foreach (var target in paths)
		{
			com.AddTarget(target);
        }
		com.EndTarget();

    }

    public void Clear()
    {
        // Only the registry is emptied here; the spawned objects go with the pool deletion.
        _characters.Clear();
        XEngine.PoolManager.Instance().Delete(POOL_NAME);
    }

    #endregion

}
