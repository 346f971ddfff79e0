/*
 * Reuses AudioSource components on this GameObject instead of adding one per sound. GetInstance
 * takes the oldest pooled source or adds a new one, and Pool puts one back. Both reset the source,
 * so no clip, volume or loop setting carries over. Awake prewarms prewarmCount sources.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSourcePool : MonoBehaviour {

    public int prewarmCount;

    private List<AudioSource> pool {
        get {
            if(m_pool == null) m_pool = new List<AudioSource>();

            return m_pool;
        }
    }

    private List<AudioSource> m_pool;

    public AudioSource GetInstance() {
        AudioSource audioSource = null;

        if(pool.Count > 0) {
            audioSource = m_pool[0];
            pool.RemoveAt(0);
        }
        else audioSource = gameObject.AddComponent<AudioSource>();

        CleanAudioSource(audioSource);
        return audioSource;
    }

    public void Pool(AudioSource audioSource) {
        CleanAudioSource(audioSource);
        pool.Add(audioSource);
    }

    private void CleanAudioSource(AudioSource audioSource) {
        // Stopping first keeps a reused source from continuing its previous clip.
        audioSource.Stop();

        audioSource.volume = 1;
        audioSource.clip = null;
        audioSource.loop = false;
        audioSource.mute = false;
        audioSource.playOnAwake = false;
    }

    private void Prewarm() {
        for(int i = 0; i < prewarmCount; i++) {
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            pool.Add(audioSource);
        }
    }

    private void Awake() {
        Prewarm();
    }
}
