using System;

/// <summary>
/// Per-clip playback settings. A channel groups sound effects under one volume; a sting ducks
/// the background music while it plays; stopBgm stops the music when the clip starts.
/// </summary>
[Serializable]
public class AudioClipConfiguration
{
    public float volume = 1f;
    public bool loop;
    public int channel;
    public bool isSting;
    public bool stopBgm;
}
