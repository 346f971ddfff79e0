using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// This script is used on the game levels to disable the reflection probe usage by renderers on the scene.
    /// It is required because of the current HDP theme that disables reflection probe...
    /// When disabled, objects in the scene will disappear randomly sometime and it is a bug.
    /// </summary>
    public class DisableReflectionProbeUsage : MonoBehaviour
    {
        /// <summary>
        /// Runs once, four end-of-frames after Start, so renderers created or changed in the first
        /// frames are covered.
        /// </summary>
        IEnumerator Start()
        {
            //waits a few frames before disabling all
            //otherwise the meshRenderer may get disabled by some other script
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Only renderers present by then are switched off. Anything spawned later keeps its
            // probe usage.
            Renderer[] renderers = FindObjectsOfType<Renderer>();
            foreach (var rend in renderers)
            {
                rend.reflectionProbeUsage = ReflectionProbeUsage.Off;
            }
        }
    }
}
