/*
 * A received push is only logged. Opening the game from one also stores the payload in
 * Notifications, replacing any earlier waiting payload. Describe writes each key and value on its
 * own indented line.
 */
using System.Collections.Generic;
using SwrveUnity;

namespace Sony
{
  /// <summary>
  /// Logs push notifications; one that opened the game waits in Notifications until a screen
  /// processes it.
  /// </summary>
  public class SwrvePushNotificationListener : ISwrvePushNotificationListener
  {
    public void OnNotificationReceived(Dictionary<string, object> notificationJson)
    {
      SonyLog.Log(this, "Push notification received: " + Describe(notificationJson));
    }

    public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
    {
      SonyLog.Log(this, "Opened from push notification: " + Describe(notificationJson));
      // A null payload is not stored, so an earlier waiting notification stays in place.
      if (notificationJson != null) { Notifications.SetWaitingNotification(notificationJson); }
    }

    private static string Describe(Dictionary<string, object> notificationJson)
    {
      if (notificationJson == null) { return "(empty)"; }
      string text = string.Empty;
      // Each pair is appended by string concatenation, so a payload of n pairs gives n indented
      // lines after a leading newline.
      foreach (KeyValuePair<string, object> pair in notificationJson) { text += "\n    " + pair.Key + " : " + pair.Value; }
      return text;
    }
  }
}
