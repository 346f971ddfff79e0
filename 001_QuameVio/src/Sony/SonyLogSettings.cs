/*
 * Installs the logger's source filter on Awake and sets isEditor to false. The filter compares a
 * source's exact runtime type with a fixed set of types, and several types share one toggle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sony
{
  public class SonyLogSettings : MonoBehaviour
  {

    private SonyLog logger;

    void Awake()
    {
      logger = GetComponent<SonyLog>();
      logger.isLogSourceIgnored = CheckIfIgnored;
      logger.isEditor = false;
    }

    /// <summary>
    /// Returns true to suppress a log. Null sources are suppressed; a type outside the list gets a
    /// warning but is still logged. Matching is by exact type, so a subclass counts as unknown. For
    /// example, an IAM source is suppressed when logLiveOps is off.
    /// </summary>
    private bool CheckIfIgnored(object source)
    {
      if (source == null) { return true; }

      // List the types you need check to run here
      if (source.GetType() != typeof(Advertising) &&
         source.GetType() != typeof(Analytics) &&
         source.GetType() != typeof(GameConstants) &&
         source.GetType() != typeof(IAM) &&
         source.GetType() != typeof(IapVerification) &&
         source.GetType() != typeof(SwrveMessageListener) &&
         source.GetType() != typeof(SwrveButtonListener) &&
         source.GetType() != typeof(SwrvePushNotificationListener) &&
         source.GetType() != typeof(Deeplinks) &&
         source.GetType() != typeof(LocalNotifications) &&
         source.GetType() != typeof(TransactionalNotifications))
      {
        Debug.LogWarning(FormatText(this, "Unaccounted for type: " + source.GetType().ToString()));
      }


      // Then list the sources by type checks
      if ((source.GetType() == typeof(Advertising) && !logger.logAdvertising) ||
         (source.GetType() == typeof(Analytics) && !logger.logAnalytics) ||
         (source.GetType() == typeof(GameConstants) && !logger.logGameConstants) ||
         (source.GetType() == typeof(IapVerification) && !logger.logIapVerification) ||
         ((source.GetType() == typeof(IAM) || source.GetType() == typeof(SwrveMessageListener) || source.GetType() == typeof(SwrveButtonListener) || source.GetType() == typeof(SwrvePushNotificationListener) || source.GetType() == typeof(Deeplinks)) && !logger.logLiveOps) ||
         ((source.GetType() == typeof(LocalNotifications) || source.GetType() == typeof(TransactionalNotifications)) && !logger.logLocalNotifications))
      { return true; }

      // Failed no checks, it's fine
      return false;
    }


    /// <summary>
    /// Removes "Sony (" and every ")" from the source's text and brackets the rest, so "Sony (X)"
    /// gives a header line "[X]" above the text.
    /// </summary>
    string FormatText(object source, string text)
    {
      string temp = source.ToString().Replace("Sony (", string.Empty).Replace(")", string.Empty);
      temp = "\n[" + temp + "]";
      return temp + "\n" + text;
    }

  }
}
