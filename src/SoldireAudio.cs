/*
 * Plays a looping soldier sound on this object's AudioSource and caches loaded clips by path. Init
 * preloads the move sound for three unit types; the other types load nothing. PlaySound loads or
 * reuses a clip, activates the object and loops the clip. A name of "null" or an empty name
 * instead stops playback and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using Values;


public class SoldireAudio : MonoBehaviour
{
   
    AudioSource m_kAudioSource = null;
    private const int MAX_CACHED_AUDIO = 5;
    public Dictionary<string, AudioClip> cachedClipDic = new Dictionary<string, AudioClip>();

    public void Init(EMILITYPE mili)
    {
        m_kAudioSource = GetComponent<AudioSource>();
        string path = string.Empty;

        switch (mili)
        {
            case EMILITYPE.MT_QIANG:
                path = ResourcePaths.AudioPath.SOLDIER_MOVE_AUDIO[0];
                break;
            case EMILITYPE.MT_GONG:
                path = ResourcePaths.AudioPath.SOLDIER_MOVE_AUDIO[1];
                break;
            case EMILITYPE.MT_QI:
                path = ResourcePaths.AudioPath.SOLDIER_MOVE_AUDIO[2];
                break;
        }

        // Init only puts the clip in the cache; it does not start playback.
        if (path != string.Empty)
            LoadAudio(path);
    }

    void OnDestroy()
    {
        cachedClipDic.Clear();
    }


    private AudioClip LoadAudio(string audioName)
    {
        AudioClip clip = null;
        // Failed loads (null) are not cached, so a later call tries to load again.
        if (!cachedClipDic.TryGetValue(audioName, out clip))
        {
            clip = ResourceMgr.LoadAudioClip(audioName);
            if (clip != null)
            {
                cachedClipDic.Add(audioName, clip);
            }
        }
        return clip;
    }

    public void SetActive(bool bActive)
    {
        this.gameObject.SetActive(bActive);
    }

    public void PlaySound(string audioName)
    {
        // Fetched lazily because PlaySound can run before Init has looked up the AudioSource.
        if (m_kAudioSource == null)
            m_kAudioSource = GetComponent<AudioSource>();

        if (m_kAudioSource == null)
        {
            Debug.LogError("[SoldireAudio]Cannot find AudioSource");
            return;
        }

        // The literal text "null" is treated the same as an empty name.
        if (audioName == "null" || audioName == string.Empty)
        {
            m_kAudioSource.clip = null;
            m_kAudioSource.Stop();
            this.gameObject.SetActive(false);
            return;
        }

        AudioClip clip = LoadAudio(audioName);
        // If no clip loads, the current playback and the object's active state are left unchanged.
        if (clip != null)
        {
            this.gameObject.SetActive(true);
            m_kAudioSource.clip = clip;
            m_kAudioSource.loop = true;
            m_kAudioSource.Play();
        }
    }

    public void SetVolume(float v)
    {
        if (m_kAudioSource == null)
            m_kAudioSource = GetComponent<AudioSource>();
        // Without an AudioSource the volume change is dropped silently.
        if (m_kAudioSource != null)
        {
            m_kAudioSource.volume = v;
        }
    }

}
