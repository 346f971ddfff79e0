/*
 * Pairs an audio clip with its playback settings for inspector editing.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioConfigPair
{
    public AudioClip audioClip;
    public AudioClipConfiguration config = new AudioClipConfiguration();
}
