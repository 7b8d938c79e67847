/*
 * Buffers log lines in memory under a key built from the type and detail names joined by a bar,
 * e.g. "ECLT_GAMESTART_FLOW|InitSdk", and sends all of one key's lines as a single JSON POST when
 * Upload is called with the same pair. The post runs as a coroutine on Game with a 10-second
 * timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public enum EClientLogType
{
    ECLT_GAMESTART_FLOW = 1,
    ECLT_BATTLE_EXCEPTION,
}

public enum EClientDetailLogType
{
    InitSdk = 1,
    GetServerList,
    DownloadAnnouncement,
    CheckVersion,
    DownloadUabList,
    DownloadUab,
    DecompressUab,
    ExtractAssets,
    InitSystem,
    SwitchCdn,
    EnterGame,
    BattleException,
}

/// <summary>
/// Collects the client's log lines per log type and detail, and posts them to the client-log URL
/// as {"type", "detail", "device_id", "content"} with the lines joined by "\n".
/// </summary>
public class ClientLogUploader
{
    Dictionary<string, List<string>> m_contents = new Dictionary<string, List<string>>();

    // This device's id, made once and kept in PlayerPrefs.
    public static string LocalId
    {
        get
        {
            string id = PlayerPrefs.GetString("LOCAL_ID");
            // An empty result means no id has been stored yet; the new id is 32 hex digits with no
            // dashes.
            if (id == string.Empty)
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("LOCAL_ID", id);
            }
            return id;
        }
    }

    public void AddContent(EClientLogType type, EClientDetailLogType detail, string content)
    {
        string key = type + "|" + detail;
        if (!m_contents.ContainsKey(key))
        {
            m_contents[key] = new List<string>();
        }
        m_contents[key].Add(content);
    }

    public void Upload(EClientLogType type, EClientDetailLogType detail)
    {
        string key = type + "|" + detail;
        List<string> lines;
        // A pair with nothing buffered sends nothing.
        if (!m_contents.TryGetValue(key, out lines))
        {
            return;
        }
        // The entry is removed before the post starts, so lines added afterwards begin a new batch
        // and are not sent with this one.
        m_contents.Remove(key);

        JsonData jd = new JsonData();
        jd["type"] = (int)type;
        jd["detail"] = (int)detail;
        jd["device_id"] = LocalId;
        jd["content"] = string.Join("\n", lines);
        Game.Instance().StartCoroutine(post(jd.ToJson()));
    }

    IEnumerator post(string body)
    {
        using (HttpRequest request = new HttpRequest(Singleton<GameCfgManager>.Instance().ClientLogUrl, HttpRequest.RequestMethod.POST, body, 10))
        {
            // Send yields until the request's task ends, and leaving the using block then disposes
            // the request, whatever the outcome.
            yield return request.Send();
        }
    }
}
