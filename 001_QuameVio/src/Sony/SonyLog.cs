/*
 * Static calls go through one registered instance. Init keeps the first caller and ignores later
 * ones. Log and Warning consult the isLogSourceIgnored predicate, while Error skips it. Each line
 * is tagged from the source's ToString, made bold when isEditor is set.
 */
using System;
using UnityEngine;

namespace Sony
{
  /// <summary>
  /// Tagged logger for the Sony components. The per-area flags are set in the inspector;
  /// SonyLogSettings decides which sources are muted. Errors are always written.
  /// </summary>
  public class SonyLog : MonoBehaviour
  {
    public bool logAdvertising = true;
    public bool logAnalytics = true;
    public bool logGameConstants = true;
    public bool logIapVerification = true;
    public bool logLiveOps = true;
    public bool logLocalNotifications = true;

    [HideInInspector] public Func<object, bool> isLogSourceIgnored;
    [HideInInspector] public bool isEditor;

    private static SonyLog instance;

    public void Init()
    {
      // A second Init leaves the first instance in place, even if that object has since been
      // destroyed.
      if (instance != null) { return; }
      instance = this;
    }

    public static void Log(object source, string text)
    {
      if (IsIgnored(source)) { return; }
      Debug.Log(Format(source, text));
    }

    public static void Warning(object source, string text)
    {
      if (IsIgnored(source)) { return; }
      Debug.LogWarning(Format(source, text));
    }

    public static void Error(object source, string text)
    {
      Debug.LogError(Format(source, text));
    }

    private static bool IsIgnored(object source)
    {
      // Before Init, or while the predicate is unset, nothing is muted.
      return instance != null && instance.isLogSourceIgnored != null && instance.isLogSourceIgnored(source);
    }

    private static string Format(object source, string text)
    {
      // With "Sony (" and ")" removed, a source whose ToString is "Sony (Ads)" tags its line
      // "[Ads] text". A null source gives "[Sony]".
      string tag = source == null ? "Sony" : source.ToString().Replace("Sony (", string.Empty).Replace(")", string.Empty);
      if (instance != null && instance.isEditor) { tag = "<b>" + tag + "</b>"; }
      return "[" + tag + "] " + text;
    }
  }
}
