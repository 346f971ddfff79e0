/*
 * Initializes the SDK layer once per app: the first instance persists across scene loads, and any
 * later copy destroys its own GameObject. Awake calls Init on sibling components in a fixed order,
 * and each must be on the same GameObject. It then configures the Swrve component found on the
 * object or a child, starts it with the app keys, and attaches a resources callback plus message,
 * button and push listeners.
 */
using System;
using UnityEngine;

namespace Sony
{
  public class SonyInitializer : MonoBehaviour
  {

    private static SonyInitializer instance;
    private static Action onSonyInitializedCallback;

    void Awake()
    {
      if (instance != null) { Destroy(gameObject); return; }
      instance = this;
      DontDestroyOnLoad(gameObject);
      
      // Mandatory initializers go here
      GetComponent<SonyLog>().Init();
      GetComponent<GameConstants>().Init();
      GetComponent<Analytics>().Init();
      GetComponent<SonyUtility>().Init();
      GetComponent<Deeplinks>().Init();

      GetComponent<IapVerification>().Init();
      GetComponent<IAM>().Init();
      GetComponent<LocalNotifications>().Init();
      GetComponent<TransactionalNotifications>().Init();

      // Detect and fire off the swrve init
      SwrveComponent swrveComp = GetComponentInChildren<SwrveComponent>();
      swrveComp.Config.AppStore = string.Empty; // The *_play and *_ios indicators take care of this.
      swrveComp.Config.UserId = SystemInfo.deviceUniqueIdentifier;
      swrveComp.Config.GCMSenderId = Keys.SWRVE_GCM_SENDER_ID;
      swrveComp.Config.GCMPushNotificationTitle = Keys.SWRVE_GCM_PUSH_TITLE;
      swrveComp.Config.PushNotificationEnabled = true;
      swrveComp.Config.DefaultAndroidChannel = new SwrveUnity.AndroidChannel(Keys.SWRVE_ANDROID_NOTIF_CHANNEL, Keys.SWRVE_ANDROID_NOTIF_CHANNEL, SwrveUnity.AndroidChannel.ImportanceLevel.Default);
      SwrveLog.Level = SwrveLog.LogLevel.Error;
      // The configuration is set before Init; the resources callback and listeners are attached
      // afterwards through swrveComp.SDK.
      swrveComp.Init(Keys.SWRVE_APP_ID, Keys.SWRVE_API_KEY);
      swrveComp.SDK.ResourcesUpdatedCallback += GameConstants.OnSwrveResourcesUpdated;

      // Your Swrve Listeners
      swrveComp.SDK.GlobalMessageListener = new SwrveMessageListener();
      swrveComp.SDK.GlobalCustomButtonListener = new SwrveButtonListener();
      swrveComp.SDK.PushNotificationListener = new SwrvePushNotificationListener();
    }

  }
}
