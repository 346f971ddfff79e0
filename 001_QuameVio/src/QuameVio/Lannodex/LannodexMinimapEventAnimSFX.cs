/*
 * Plays the given audio clip as a sound effect through the shared AudioManager instance, and does
 * nothing when the clip is null.
 */
using QuameVio;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using QuameVio.Services.GalacticEvents;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventAnimSFX : MonoBehaviour
    {
        public void PlayAudioClip(AudioClip clipName)
        {
            if(clipName != null)
            {
                AudioManager.instance.PlaySoundEffect(clipName);
            }
        }
    }
}
