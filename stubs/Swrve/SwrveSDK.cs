// Stand-in for SwrveSDK and IapRewards (Swrve SDK for Unity): records every event, purchase and user update it is sent (Events, UserAttributes); messages only from campaigns put into Campaigns; resources are empty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SwrveUnity;
using SwrveUnity.Messaging;

public class IapRewards
{
    public IapRewards() { }

    public IapRewards(string currencyName, long amount) { AddCurrency(currencyName, amount); }

    public readonly Dictionary<string, long> Currencies = new Dictionary<string, long>();

    public void AddCurrency(string name, long amount) { Currencies[name] = amount; }
}

public class SwrveSDK
{
    public readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();
    public readonly Dictionary<string, string> UserAttributes = new Dictionary<string, string>();
    public readonly List<SwrveBaseCampaign> Campaigns = new List<SwrveBaseCampaign>();

    public Action ResourcesUpdatedCallback;
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public ISwrvePushNotificationListener PushNotificationListener;

    public bool Initialised { get; private set; }
    public int AppId { get; private set; }
    public string ApiKey { get; private set; }
    public SwrveConfig Config { get; private set; }
    public string UserId { get; private set; }

    internal void Init(MonoBehaviour container, int appId, string apiKey, SwrveConfig config)
    {
        AppId = appId;
        ApiKey = apiKey;
        Config = config ?? new SwrveConfig();
        UserId = string.IsNullOrEmpty(Config.UserId) ? SystemInfo.deviceUniqueIdentifier : Config.UserId;
        Initialised = true;
        Record("session_start", null);
        if (container != null) container.StartCoroutine(ResourcesLoaded());
    }

    // Resources (none here) count as loaded on the frame after Init, as the SDK reports them after start.
    System.Collections.IEnumerator ResourcesLoaded()
    {
        yield return null;
        if (ResourcesUpdatedCallback != null) ResourcesUpdatedCallback();
    }

    void Record(string type, Dictionary<string, object> fields)
    {
        var e = fields ?? new Dictionary<string, object>();
        e["type"] = type;
        e["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Events.Add(e);
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        Record("event", new Dictionary<string, object>
        {
            { "name", name },
            { "payload", payload == null ? new Dictionary<string, string>() : new Dictionary<string, string>(payload) }
        });
        var message = GetBaseMessage(name, payload) as SwrveMessage;
        if (message != null) Show(message);
    }

    public void Purchase(string item, string currency, long cost, long quantity)
    {
        Record("purchase", new Dictionary<string, object> { { "item", item }, { "currency", currency }, { "cost", cost }, { "quantity", quantity } });
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        if (attributes == null) return;
        foreach (var kv in attributes) UserAttributes[kv.Key] = kv.Value;
        Record("user", new Dictionary<string, object> { { "attributes", new Dictionary<string, string>(attributes) } });
    }

    public void IapGooglePlay(string productId, double productPrice, string currency, IapRewards rewards, string purchaseData, string dataSignature)
    {
        Record("iap", new Dictionary<string, object>
        {
            { "product_id", productId }, { "cost", productPrice }, { "local_currency", currency },
            { "rewards", rewards == null ? new Dictionary<string, long>() : new Dictionary<string, long>(rewards.Currencies) },
            { "receipt", purchaseData }, { "receipt_signature", dataSignature }, { "app_store", "google" }
        });
    }

    public SwrveBaseMessage GetBaseMessage(string eventName, IDictionary<string, string> payload)
    {
        if (string.IsNullOrEmpty(eventName)) return null;
        foreach (var c in Campaigns)
        {
            if (c == null || c.MessageCenter || c.Message == null) continue;
            if (c.Triggers.Any(t => string.Equals(t, eventName, StringComparison.OrdinalIgnoreCase))) return c.Message;
        }
        return null;
    }

    public List<SwrveBaseCampaign> GetMessageCenterCampaigns()
    {
        return Campaigns.Where(c => c != null && c.MessageCenter).ToList();
    }

    public void ShowMessageCenterCampaign(SwrveBaseCampaign campaign)
    {
        if (campaign == null || campaign.Message == null) return;
        Show(campaign.Message);
    }

    void Show(SwrveMessage message)
    {
        Record("impression", new Dictionary<string, object> { { "id", message.Id } });
        if (GlobalMessageListener != null)
            GlobalMessageListener.OnShow(new SwrveMessageFormat { Name = message.Name, Message = message });
    }
}
