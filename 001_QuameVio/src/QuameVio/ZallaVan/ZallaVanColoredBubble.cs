using UnityEngine;

using QuameVio.BubbleShooter;

#pragma warning disable 168

namespace QuameVio.ZallaVan {
  /// <summary>
  /// Class for the ZallaVan colored bubble
  /// </summary>
  public class ZallaVanColoredBubble : ColoredBubble {

    // index into the set of pop sfx
    static int s_currentPopSfxIndex = 0;
    [SerializeField]
    private System.Collections.Generic.List<AudioClip> newPopSfx;
    
    protected override void PlayPopSfx() {
      // The shared index moves only when a sound really plays, so every coloured bubble steps
      // through one common cycle of sounds.
      if (newPopSfx [s_currentPopSfxIndex] && AudioManager.instance.PlaySoundEffect (newPopSfx [s_currentPopSfxIndex])) {
        s_currentPopSfxIndex = (s_currentPopSfxIndex + 1) % newPopSfx.Count;
      }
    }
  }
} 
