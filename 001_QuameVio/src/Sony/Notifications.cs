/*
 * Keeps at most one pending payload in a static field, and a new one replaces the old.
 * ProcessNotification takes the payload and clears it before acting, so each payload is handled
 * once. Without the popup, coins win over a deeplink and onProcessed runs right away. With the
 * popup, coins are granted when its rewards end, and onProcessed runs only after it closes.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;

namespace Sony
{
  /// <summary>
  /// Holds the push notification that opened the game until a screen processes it: a "coins"
  /// payload grants coins, a "deeplink" payload runs the deeplink. Shown in the
  /// "PushNotificationPopup" when the popup service has one.
  /// </summary>
  public static class Notifications
  {
    private static Dictionary<string, object> waitingNotification;

    public static bool DidLaunchFromNotification;

    public static bool IsNotificationWaiting { get { return waitingNotification != null; } }

    public static void SetWaitingNotification(Dictionary<string, object> notificationJson)
    {
      waitingNotification = notificationJson;
    }

    public static void ProcessNotification(Action onProcessed)
    {
      Dictionary<string, object> payload = waitingNotification;
      // The field is cleared first, so a second call made during processing finds nothing and only
      // runs its callback.
      waitingNotification = null;
      if (payload == null) { Done(onProcessed); return; }

      PopupService popupService = PopupService.instance;
      PushNotificationPopup popup = popupService == null ? null : popupService.GetPopup<PushNotificationPopup>("PushNotificationPopup");
      if (popup == null)
      {
        if (payload.ContainsKey("coins")) { GrantCoins(payload); }
        else if (payload.ContainsKey("deeplink")) { Deeplinks.Process(payload["deeplink"].ToString()); }
        Done(onProcessed);
        return;
      }

      Action onEnded = () => { if (payload.ContainsKey("coins")) { GrantCoins(payload); } };
      // Closing the popup is what completes processing. Until onClose runs, the caller's
      // onProcessed is held back.
      Action onClose = () => { popupService.ClosePopup(popup); Done(onProcessed); };
      popup.ShowPushRewards(payload, onEnded, onClose);
      popupService.OpenPopup(popup);
    }

    private static void GrantCoins(Dictionary<string, object> payload)
    {
      if (SaveService.instance == null) { SonyLog.Error(null, "No save service to grant push notification coins."); return; }
      // Convert.ToInt32 takes a boxed number or numeric text. Text that is not a number throws
      // here.
      SaveService.instance.playerData.PurchaseCoins(Convert.ToInt32(payload["coins"]), "push notification", CoinEffector.REWARD);
      SaveService.instance.Save();
    }

    private static void Done(Action onProcessed)
    {
      if (onProcessed != null) { onProcessed(); }
    }
  }
}
