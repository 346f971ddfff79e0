// Stand-in for SwrveComponent (Swrve SDK for Unity): the scene component that holds the Swrve config and SDK; Init starts the stand-in SDK, nothing is sent anywhere.
using UnityEngine;
using SwrveUnity;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance;

    public SwrveConfig Config = new SwrveConfig();
    public SwrveSDK SDK;

    protected virtual void Awake()
    {
        if (Instance == null) Instance = this;
        if (SDK == null) SDK = new SwrveSDK();
    }

    public void Init(int appId, string apiKey)
    {
        if (SDK == null) SDK = new SwrveSDK();
        SDK.Init(this, appId, apiKey, Config);
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
