/*
 * Static helpers that run delayed callbacks as coroutines on the one instance Init registers, so
 * Init must run before any delay method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sony
{
  public class SonyUtility : MonoBehaviour
  {

    private static SonyUtility instance;

    public void Init() {
      if (instance != null) { return; }
      instance = this;
    }

    /// <summary>
    /// Diagonal size in inches from pixels divided by dpi: 1080 by 1920 at 480 dpi gives 2.25 and
    /// 4, so about 4.59.
    /// </summary>
    public static float GetDeviceSize()
    {
      float width = Screen.width / Screen.dpi;
      float height = Screen.height / Screen.dpi;
      float size = Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(height, 2));
      return size;
    }

    public static void DelayByFrames(int numberOfFrames, System.Action callback) {
      instance.StartCoroutine(instance.DelayByFramesCR(numberOfFrames, callback));
    }
    /// <summary>
    /// A coroutine runs up to its first yield inside StartCoroutine, so zero or negative frame
    /// counts call back immediately.
    /// </summary>
    IEnumerator DelayByFramesCR(int numberOfFrames, System.Action callback) {
      for (int i = 0; i < numberOfFrames; i++) { yield return null;
      }
      if (callback != null) { callback(); }
    }

    public static void DelayBySeconds(float seconds, System.Action callback) {
      // Passing a float selects the seconds overload, despite the shared name.
      instance.StartCoroutine(instance.DelayByFramesCR(seconds, callback));
    }
    IEnumerator DelayByFramesCR(float seconds, System.Action callback) {
      yield return new WaitForSeconds(seconds);
      if (callback != null) { callback(); }
    }

    public static void DelayUntilTrue(System.Func<bool> condition, System.Action action) {
      instance.StartCoroutine(instance.DelayUntilTrueCR(condition, action));
    }
    /// <summary>
    /// The condition is tested before the first yield, so if it is already true the action runs at
    /// once; otherwise it is checked once per frame.
    /// </summary>
    IEnumerator DelayUntilTrueCR(System.Func<bool> condition, System.Action action) {
      while (!condition.Invoke()) {
        yield return null;
      }
      if (action != null) { action.Invoke(); }
    }
  }
}
