using System.Collections.Generic;
using UnityEngine;

public enum AUDIO_TYPE
{
    AT_LOGIN_BGM = 34,
}

/// <summary>
/// Plays the client's sounds, one AudioSource per AUDIO_TYPE, on an object that outlives scene loads.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    static AudioPlayer m_instance;

    Dictionary<int, AudioSource> m_kSources = new Dictionary<int, AudioSource>();

    public static AudioPlayer Instance()
    {
        if (m_instance == null)
        {
            GameObject go = new GameObject("AudioPlayer");
            DontDestroyOnLoad(go);
            m_instance = go.AddComponent<AudioPlayer>();
        }
        return m_instance;
    }

    // The sound plays on the parent's object when one is given, else on the player's own.
    public void Play(AUDIO_TYPE type, string path, bool loop, float volume, Transform parent)
    {
        Release((int)type);
        AudioSource source = (parent != null ? parent.gameObject : gameObject).AddComponent<AudioSource>();
        source.clip = Resources.Load<AudioClip>(path);
        source.loop = loop;
        source.volume = volume;
        source.Play();
        m_kSources[(int)type] = source;
    }

    public void Release(int type)
    {
        AudioSource source;
        if (m_kSources.TryGetValue(type, out source))
        {
            m_kSources.Remove(type);
            source.Stop();
            Destroy(source);
        }
    }
}
