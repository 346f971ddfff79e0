/*
 * Starts the DeltaDNA SDK and turns dictionaries and transactions into DeltaDNA events. Each event
 * gets a standard payload from the subclass appended, and every event's parameters are logged.
 * Install, update and purchase events are also sent to Swrve, Facebook and Adjust. Init must run
 * once before anything else; it records an install or upgrade and, if enabled, starts coroutines
 * that fetch advertising IDs. Game events raised before the SDK reports started are held in a
 * list, and one coroutine sends them once it has. PlayerPrefs keys remember the last played
 * version and whether each advertising ID was already sent, so those events fire once per change.
 */
using com.adjust.sdk;
using DeltaDNA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sony {

  public abstract class AnalyticsBase : MonoBehaviour {

    [SerializeField] bool fireEventsInEditor;
    /// <summary>
    /// When false, Init does not start either advertising-ID coroutine.
    /// </summary>
    [SerializeField] bool collectAdIdentifiers;

    /// <summary>
    /// Hook called at the end of Init, after the SDK start and the install or upgrade check.
    /// </summary>
    abstract protected void RunWhenInitialized();
    /// <summary>
    /// Parameters appended to every game and transaction event after its own; returning null adds
    /// nothing.
    /// </summary>
    abstract protected Dictionary<string, object> GetStandardPayload();

    /// <summary>
    /// Refuses to run without an SDK instance or once the SDK has started, so a second call only
    /// logs an error. The logging level and client version are set before StartSDK, and the
    /// device's unique identifier is passed as the user ID.
    /// </summary>
    public virtual void Init() {
      if (DDNA.Instance == null) { SonyLog.Error(this, "Init has a null DDNA.Instance"); return; }
      if (DDNA.Instance.HasStarted) { SonyLog.Error(this, "Init says DDNA.Instance has already started."); return; }

      DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);
      DDNA.Instance.ClientVersion = CurrentBundleVersion.version;
      DDNA.Instance.StartSDK(Keys.DDNA_ENV_KEY, Keys.DDNA_COLLECT_URL, Keys.DDNA_ENGAGE_URL, SystemInfo.deviceUniqueIdentifier);

      RunInitialAnalytics();
      RunWhenInitialized();
    }
    void RunInitialAnalytics() {
      DetermineNewInstallOrUpgrade();
      if (collectAdIdentifiers) {
        StartCoroutine(CapturePlatformAdId());
        StartCoroutine(CaptureAdjustAdId());
      }
    }

    /// <summary>
    /// Builds a game event from a dictionary: the "eventName" entry names the schema, the other
    /// entries become parameters, then the standard payload follows. For example {eventName:
    /// "basicEvent", itemName: "x"} yields a basicEvent event with itemName plus the standard
    /// fields. Null input or a missing name only logs an error.
    /// </summary>
    protected void Finalize_Game_Event(Dictionary<string, object> eventData) {
      if (eventData == null) { SonyLog.Error(this, "Null incoming eventData"); return; }
      if (!eventData.ContainsKey("eventName")) { SonyLog.Error(this, "Incoming eventData does not contain required 'eventName' parameter."); return; }

      GameEvent gameEvent = new GameEvent(eventData["eventName"].ToString());
      foreach (KeyValuePair<string, object> kvp in eventData) {
        if (kvp.Key != "eventName") { gameEvent.AddParam(kvp.Key, kvp.Value); }
      }

      Dictionary<string, object> standardPayload = GetStandardPayload();
      if (standardPayload != null) {
        foreach (KeyValuePair<string, object> kvp in standardPayload) {
          gameEvent.AddParam(kvp.Key, kvp.Value);
        }
      }

      string text = "Analytics event logged. Schema: " + gameEvent.Name;
      // Reads the parameters back from the event's dictionary form, so the log shows exactly what
      // will be recorded.
      Dictionary<string, object> dict = (Dictionary<string, object>)gameEvent.AsDictionary()["eventParams"];
      foreach (KeyValuePair<string, object> kvp in dict) {
        text += "\n    " + kvp.Key + " : " + kvp.Value;
      }
      text += "\n";
      SonyLog.Log(this, text);

      // Before the SDK has started, events are queued. The flag lets only the first queued event
      // start the waiting coroutine; later ones just join the list.
      if (DDNA.Instance.HasStarted) {
        DDNA.Instance.RecordEvent(gameEvent);
      } else {
        if (queuedEvents == null){ queuedEvents = new List<GameEvent>(); }
        if (!isWaitingForDDNA) {
          isWaitingForDDNA = true;
          StartCoroutine(FireQueuedEventsOnceStarted());
        }
        queuedEvents.Add(gameEvent);
      }
    }

    /// <summary>
    /// Adds the standard payload after the caller's parameters, logs, and records the transaction
    /// directly, without the HasStarted check that game events go through.
    /// </summary>
    protected void Finalize_Transaction_Event(Transaction t) {
      Dictionary<string, object> standardPayload = GetStandardPayload();
      if (standardPayload != null) {
        foreach (KeyValuePair<string, object> kvp in standardPayload) {
          t.AddParam(kvp.Key, kvp.Value);
        }
      }

      string text = "> Analytics event logged. Schema: " + t.Name;
      Dictionary<string, object> dict = (Dictionary<string, object>)t.AsDictionary()["eventParams"];
      foreach (KeyValuePair<string, object> kvp in dict) {
        text += "\n    " + kvp.Key + " : " + kvp.Value;
      }
      text += "\n\n";
      SonyLog.Log(this, text);

      DDNA.Instance.RecordEvent(t);
    }

    bool isWaitingForDDNA;
    List<GameEvent> queuedEvents;
    /// <summary>
    /// Polls each frame until the SDK reports started, waits one more frame, then logs and records
    /// the queued events in the order they were added.
    /// </summary>
    IEnumerator FireQueuedEventsOnceStarted() {
      while (!DDNA.Instance.HasStarted) { yield return null; }
      yield return null;

      for (int i = 0; i < queuedEvents.Count; i++) {
        string text = "Analytics event logged. Schema: " + queuedEvents[i].Name;
        Dictionary<string, object> dict = (Dictionary<string, object>)queuedEvents[i].AsDictionary()["eventParams"];
        foreach (KeyValuePair<string, object> kvp in dict) {
          text += "\n    " + kvp.Key + " : " + kvp.Value;
        }
        text += "\n";
        SonyLog.Log(this, text);
        DDNA.Instance.RecordEvent(queuedEvents[i]);
      }
    }

    /// <summary>
    /// Records a spend of productPrice "coins", typed as premium virtual currency, for one item
    /// named productName. Extra parameters are added before the standard payload, and the same
    /// purchase then goes to Swrve with quantity 1.
    /// </summary>
    protected void Finalize_VirtualPurchase_Event(string productName, int productPrice, Dictionary<string, object> extraParams) {
      Transaction t = new Transaction(productName, "PURCHASE", new Product().AddItem(productName, "ITEM", 1), new Product().AddVirtualCurrency("coins", "PREMIUM", productPrice));
      if (extraParams != null) {
        foreach (KeyValuePair<string, object> kvp in extraParams) {
          t.AddParam(kvp.Key, kvp.Value);
        }
      }
      Finalize_Transaction_Event(t);

      SwrveComponent.Instance.SDK.Purchase(productName, "coins", productPrice, 1);
    }

    protected void Finalize_Iap_Event(UnityEngine.Purchasing.Product p, string rewardName, int rewardAmount, Dictionary<string, object> extraParams) {

      // The Unity purchase receipt is JSON whose "Payload" field holds the store's native payload;
      // that payload is decoded again below for its "json" and "signature" fields.
      Hashtable itemPackage = MiniJSON.jsonDecode(p.receipt) as Hashtable;
      string itemPackageId = p.definition.id;
      decimal localizedPrice = p.metadata.localizedPrice;
      string localizedCurrency = p.metadata.isoCurrencyCode;
      var nativeGooglePayload = itemPackage["Payload"];

      string transactionId = p.transactionID;
      string transactionReceipt = nativeGooglePayload.ToString();
      // Defaults: if the payload does not decode to an object, the raw payload stays as the
      // receipt and the transaction ID is sent as the signature.
      string transactionReceiptSignature = transactionId;

      Hashtable jsonHashNestOne = MiniJSON.jsonDecode(transactionReceipt) as Hashtable;
      if (jsonHashNestOne != null) {
        if (jsonHashNestOne.ContainsKey("signature")) { transactionReceiptSignature = jsonHashNestOne["signature"].ToString(); }
        if (jsonHashNestOne.ContainsKey("json")) { transactionReceipt = jsonHashNestOne["json"].ToString(); }
      }


      // The amount in the currency's minor unit: none for zero-decimal currencies, thousandths for three-decimal ones.
      string[] noMinor = { "BIF", "CLP", "DJF", "GNF", "ISK", "JPY", "KMF", "KRW", "PYG", "RWF", "UGX", "VND", "VUV", "XAF", "XOF", "XPF" };
      string[] threeMinor = { "BHD", "IQD", "JOD", "KWD", "LYD", "OMR", "TND" };
      // Example: 0.99 USD uses scale 100 and gives cost "99"; 120 JPY uses 1 and gives "120";
      // 1.250 KWD uses 1000 and gives "1250". Math.Round on a decimal rounds halves to even.
      decimal scale = System.Array.IndexOf(noMinor, localizedCurrency) >= 0 ? 1m : System.Array.IndexOf(threeMinor, localizedCurrency) >= 0 ? 1000m : 100m;
      string cost = System.Math.Round(localizedPrice * scale).ToString("0", System.Globalization.CultureInfo.InvariantCulture);

      // DeltaDNA gets the reward as premium currency received and the real price spent in minor
      // units, tagged as a GOOGLE server purchase with the receipt and signature.
      Transaction t = new Transaction(itemPackageId, "PURCHASE", new Product().AddVirtualCurrency(rewardName, "PREMIUM", rewardAmount), new Product().SetRealCurrency(localizedCurrency, System.Convert.ToInt32(cost)));
      t.SetProductId(itemPackageId);
      t.SetServer("GOOGLE");
      t.AddParam("transactionReceipt", transactionReceipt);
      t.AddParam("transactionReceiptSignature", transactionReceiptSignature);
      // Swrve receives the price in major units, not the minor-unit cost, along with the same
      // receipt and signature.
      SwrveComponent.Instance.SDK.IapGooglePlay(itemPackageId, double.Parse(localizedPrice.ToString()), localizedCurrency, new IapRewards(rewardName, rewardAmount), transactionReceipt, transactionReceiptSignature);
      if (extraParams != null) {
        foreach (KeyValuePair<string, object> kvp in extraParams) {
          t.AddParam(kvp.Key, kvp.Value);
        }
      }
      Finalize_Transaction_Event(t);

      // Facebook gets the price in major units as a float, with the product ID under
      // "packagename".
      float revenue = (float)localizedPrice;
      Dictionary<string, object> payload = new Dictionary<string, object>() {
        { "packagename", itemPackageId }
      };

      Facebook.Unity.FB.LogPurchase(revenue, localizedCurrency, payload);
    }

    /// <summary>
    /// Sends one Adjust event, identified by its token, and one Facebook app event. Nothing here
    /// checks for an earlier purchase, so the caller decides when this runs.
    /// </summary>
    protected void PerformFirstPurchaseTracking() {
      SonyLog.Log(this, "Now sending First-Purchase events to Adjust and Facebook.");

      AdjustEvent adjustPropEvent = new AdjustEvent("1nt7z0");
      Adjust.trackEvent(adjustPropEvent);

      Facebook.Unity.FB.LogAppEvent("first_purchase");
    }

    /// <summary>
    /// Compares the stored last played version with the current one. No key means a fresh install
    /// and sends appInstalled; a different value sends appUpdated with the old version; an equal
    /// value sends nothing. The key is rewritten before the events fire, so each install or version
    /// change is reported once.
    /// </summary>
    void DetermineNewInstallOrUpgrade() {
      if (!PlayerPrefs.HasKey("LatestPlayedVersion")) {
        PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);
        SwrveComponent.Instance.SDK.NamedEvent("appInstalled", new Dictionary<string, string>() { { "version", CurrentBundleVersion.version } });
        Finalize_Game_Event(new Dictionary<string, object>() {
					{"eventName", "appInstalled"},
					{"clientVersion", CurrentBundleVersion.version}
				});
      }
      else if (PlayerPrefs.GetString("LatestPlayedVersion") != CurrentBundleVersion.version) {
        string previousVersion = PlayerPrefs.GetString("LatestPlayedVersion");
        PlayerPrefs.SetString("LatestPlayedVersion", CurrentBundleVersion.version);
        SwrveComponent.Instance.SDK.NamedEvent("appUpdated", new Dictionary<string, string>() { { "version", CurrentBundleVersion.version }, { "previousVersion", previousVersion } });
        Finalize_Game_Event(new Dictionary<string, object>() {
					{"eventName", "appUpdated"},
					{"clientVersion", CurrentBundleVersion.version},
					{"previousVersion", previousVersion}
				});
      }
    }


    /// <summary>
    /// Sends the Google advertising ID once per install. The flag is set only after a non-empty ID
    /// arrives, so a failure logs a fetch-failed event and is retried on a later Init. It checks
    /// once a second for Adjust to be enabled and quietly stops after about 10 seconds.
    /// </summary>
    IEnumerator CapturePlatformAdId() {

      if (PlayerPrefs.GetInt("Sony_HasFetchedPlatformAdId", 0) == 1) { yield break; }

      float waitStart = Time.time;
      while (!Adjust.isEnabled()) {
        if (Time.time - waitStart > 10.0f) { yield break; } // Quit trying if 10 seconds goes by.
        yield return new WaitForSeconds(1.0f);
      }

      string idType = string.Empty;

      // The lambda captures idType itself, so it sees "adid_google", assigned just before the
      // fetch starts, and uses it as the parameter key.
      System.Action<string> onPlatformIdFetched = (string id) => {
        if (!string.IsNullOrEmpty(id)) {
          PlayerPrefs.SetInt("Sony_HasFetchedPlatformAdId", 1);
          Finalize_Game_Event(new Dictionary<string, object>() { { "eventName", "userProperties" }, { idType, id } });
        } else {
          Finalize_Game_Event(new Dictionary<string, object>() { { "eventName", "basicEvent" }, { "itemName", idType + "_fetchFailed" } });
        }
      };

      idType = "adid_google";
      Adjust.getGoogleAdId(onPlatformIdFetched);

    }

    /// <summary>
    /// Same once-per-install flag and 10-second wait as the Google ID, but Adjust's own ID is read
    /// synchronously.
    /// </summary>
    IEnumerator CaptureAdjustAdId() {

      if (PlayerPrefs.GetInt("Sony_HasFetchedAdjustAdId", 0) == 1) { yield break; }

      float waitStart = Time.time;
      while (!Adjust.isEnabled()) {
        if (Time.time - waitStart > 10.0f) { yield break; } // Quit trying if 10 seconds goes by.
        yield return new WaitForSeconds(1.0f);
      }

      string adid = Adjust.getAdid();
      if (!string.IsNullOrEmpty(adid)) {
        PlayerPrefs.SetInt("Sony_HasFetchedAdjustAdId", 1);
        Finalize_Game_Event(new Dictionary<string, object>() { { "eventName", "userProperties" }, { "adid_adjust", adid } });
      } else {
        Finalize_Game_Event(new Dictionary<string, object>() { { "eventName", "basicEvent" }, { "itemName", "adid_adjust_fetchFailed" } });
      }
    }

  }
}
