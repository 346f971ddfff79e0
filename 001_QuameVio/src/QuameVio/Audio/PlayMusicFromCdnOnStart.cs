/*
 * On Start, fetches the configured music file through a high-priority CDN request, loads it as an
 * AudioClip and hands it to AudioManager as background music. A download error retries after a
 * random delay of under one second. A failed clip load restarts the whole download while this
 * object is still active. An empty file name does nothing.
 */
using System.Collections;
using UnityEngine;

namespace QuameVio.Audio
{
    public class PlayMusicFromCdnOnStart : MonoBehaviour
    {
        [SerializeField] private string m_musicFilenameWithExtension = null;

        private void Start()
        {
            StartCoroutine(DownloadAndPlayRoutine());
        }

        private IEnumerator DownloadAndPlayRoutine()
        {
            if(string.IsNullOrEmpty(m_musicFilenameWithExtension))
            {
                yield break;
            }
            
            global::CdnRequest cdnDownloadRequest = new global::CdnRequest(m_musicFilenameWithExtension, global::Priority.High);
            yield return cdnDownloadRequest;

            if (string.IsNullOrEmpty(cdnDownloadRequest.Error))
            {
                ServerService.ContentDownloadManager.GetAudioClip(cdnDownloadRequest.Filename, HandleAudioLoadedCallback);
            }
            else
            {
                yield return new WaitForSeconds(Random.value);
                // Each retry starts a fresh coroutine, so retries have no limit while this
                // component keeps running.
                StartCoroutine(DownloadAndPlayRoutine());
            }
        }

        private void HandleAudioLoadedCallback(AudioClip music)
        {
            if(music)
            {
                AudioManager.instance.PlayBackgroundMusic(music);
            }
            else if(this != null && gameObject != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(DownloadAndPlayRoutine());
            }
        }
    }
}
