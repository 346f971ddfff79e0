// Stand-in for SwrveComponent (Swrve SDK for Unity): the scene component that holds the Swrve config and SDK; Init starts the stand-in SDK, nothing is sent anywhere.
using UnityEngine;
using SwrveUnity;

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent instance;

    // As Swrve's: the scene's SwrveComponent, found on first use (callers may run before its Awake).
    public static SwrveComponent Instance
    {
        get
        {
            if (!instance)
            {
                SwrveComponent[] found = FindObjectsOfType<SwrveComponent>();
                if (found.Length > 0) instance = found[0];
            }
            return instance;
        }
    }

    public SwrveConfig Config = new SwrveConfig();
    public SwrveSDK SDK = new SwrveSDK();

    protected virtual void Awake()
    {
        if (!instance) instance = this;
        if (SDK == null) SDK = new SwrveSDK();
    }

    public void Init(int appId, string apiKey)
    {
        if (SDK == null) SDK = new SwrveSDK();
        SDK.Init(this, appId, apiKey, Config);
    }

    // Called by the SDK's native side (UnitySendMessage) when the player opens the game from a push.
    public void OpenedFromPushNotification(string notificationJson)
    {
        SDK.OpenedFromPushNotification(notificationJson);
    }

    protected virtual void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
