// Stand-in for SwrveSDK and IapRewards (Swrve SDK for Unity): records every event, purchase and user update it is sent (Events, UserAttributes); resources are empty.
// In-app messages come only from the campaigns file, persistentDataPath/swrve_campaigns.json, read each time the game asks (no file: no campaigns):
//   [ { "trigger": "iam.worldMap", "name": "Gift", "text": "A gift for you", "subject": "", "messageCenter": false,
//       "buttons": [ { "name": "claim", "type": "custom", "action": "reward-{\"coins\":100}" }, { "name": "close", "type": "dismiss" } ] } ]
// A named event that a campaign's trigger matches shows its message on screen (object "SwrveMessage" under the Swrve object, with
// its text and one button per button); a press closes it, runs a custom button's action through the custom button listener, then
// tells the message listener it was dismissed. Campaign ids are their places in the file, from 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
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

    public Action ResourcesUpdatedCallback;
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public ISwrvePushNotificationListener PushNotificationListener;

    public bool Initialised { get; private set; }
    public int AppId { get; private set; }
    public string ApiKey { get; private set; }
    public SwrveConfig Config { get; private set; }
    public string UserId { get; private set; }

    public const string CampaignsFileName = "swrve_campaigns.json";
    MonoBehaviour container;

    internal void Init(MonoBehaviour container, int appId, string apiKey, SwrveConfig config)
    {
        AppId = appId;
        ApiKey = apiKey;
        Config = config ?? new SwrveConfig();
        UserId = string.IsNullOrEmpty(Config.UserId) ? SystemInfo.deviceUniqueIdentifier : Config.UserId;
        Initialised = true;
        this.container = container;
        Record("session_start", null);
        if (container != null) container.StartCoroutine(ResourcesLoaded());
    }

    List<SwrveBaseCampaign> Campaigns()
    {
        var campaigns = new List<SwrveBaseCampaign>();
        string path = Path.Combine(Application.persistentDataPath, CampaignsFileName);
        if (!File.Exists(path)) return campaigns;
        foreach (JObject c in JArray.Parse(File.ReadAllText(path)))
        {
            var campaign = new SwrveBaseCampaign { Id = campaigns.Count + 1, Subject = (string)c["subject"] ?? "", MessageCenter = (bool?)c["messageCenter"] ?? false };
            campaign.Triggers.Add((string)c["trigger"]);
            campaign.Message = new SwrveMessage { Id = campaign.Id, Campaign = campaign, Name = (string)c["name"], Text = (string)c["text"] };
            foreach (JObject b in c["buttons"] ?? new JArray())
                campaign.Message.Buttons.Add(new SwrveButton { Name = (string)b["name"], Action = (string)b["action"],
                    ActionType = (string)b["type"] == "custom" ? SwrveActionType.Custom : SwrveActionType.Dismiss });
            campaigns.Add(campaign);
        }
        return campaigns;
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
        foreach (var c in Campaigns())
        {
            if (c == null || c.MessageCenter || c.Message == null) continue;
            if (c.Triggers.Any(t => string.Equals(t, eventName, StringComparison.OrdinalIgnoreCase))) return c.Message;
        }
        return null;
    }

    public List<SwrveBaseCampaign> GetMessageCenterCampaigns()
    {
        return Campaigns().Where(c => c != null && c.MessageCenter).ToList();
    }

    public void ShowMessageCenterCampaign(SwrveBaseCampaign campaign)
    {
        if (campaign == null || campaign.Message == null) return;
        Show(campaign.Message);
    }

    void Show(SwrveMessage message)
    {
        Record("impression", new Dictionary<string, object> { { "id", message.Id } });
        var format = new SwrveMessageFormat { Name = message.Name, Message = message };
        var view = new GameObject("SwrveMessage", typeof(RectTransform));
        view.transform.SetParent(container.transform, false);
        if (!string.IsNullOrEmpty(message.Text)) view.AddComponent<Text>().text = message.Text;
        foreach (SwrveButton button in message.Buttons)
        {
            var go = new GameObject(button.Name, typeof(RectTransform));
            go.transform.SetParent(view.transform, false);
            go.AddComponent<Button>().onClick.AddListener(() => Press(view, format, button));
        }
        if (GlobalMessageListener != null) GlobalMessageListener.OnShow(format);
    }

    void Press(GameObject view, SwrveMessageFormat format, SwrveButton button)
    {
        UnityEngine.Object.Destroy(view);
        if (button.ActionType == SwrveActionType.Custom && GlobalCustomButtonListener != null) GlobalCustomButtonListener.OnAction(button.Action);
        if (GlobalMessageListener != null) GlobalMessageListener.OnDismiss(format);
    }

    // As the SDK does when the player opens the game from a push: hands its JSON payload to the push listener.
    public void OpenedFromPushNotification(string notificationJson)
    {
        if (PushNotificationListener != null) PushNotificationListener.OnOpenedFromPushNotification(JObject.Parse(notificationJson).ToObject<Dictionary<string, object>>());
    }
}
