/*
 * Sends a store purchase to a remote verification endpoint and reports the outcome through a bool
 * callback. The Product overload pulls the purchase token out of the Unity IAP receipt, and both
 * overloads run the VerifyCR coroutine. That coroutine posts a JSON body signed with an MD5 hash
 * of the receipt, a shared key and a timestamp. It then requires a nonzero result, a matching
 * response signature and a purchaseState of 0. Keys holds static configuration strings, including
 * the base URL and signing key used here.
 */
namespace Sony {
	using System;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using System.Security.Cryptography;
    using UnityEngine;
	using UnityEngine.Purchasing;

	/// <summary>
	/// LAMBDA_INVOC_URL plus verifyReceiptEP forms the request URL, and LAMBDA_SEC_SIG is mixed
	/// into both the request and the response signatures.
	/// </summary>
	public class Keys {
	    public static string SWRVE_GCM_SENDER_ID = "YOUR_GCM_SENDER_ID";
		public static string SWRVE_GCM_PUSH_TITLE = "Wheel of Fortune PUZZLE POP";
		public static string SWRVE_ANDROID_NOTIF_CHANNEL = "PUZZLE POP";

		public static string DDNA_COLLECT_URL = "https://collect.analytics.example/collect/api";
		public static string DDNA_ENGAGE_URL = "https://engage.analytics.example";

        public static string LAMBDA_INVOC_URL = "https://api.example";

	    public static int SWRVE_APP_ID = 0; //Wheel of Fortune - Puzzle Pop Swrve dashboard id
	    public static string SWRVE_API_KEY = "YOUR_SWRVE_API_KEY"; //Wheel of Fortune - Puzzle Pop Swrve dashboard key
	    public static string DDNA_ENV_KEY = "YOUR_DDNA_ENV_KEY"; //Wheel of Fortune - Puzzle Pop Deltadna Environment Key
        public static string LAMBDA_SEC_SIG = "YOUR_LAMBDA_SECRET";
	}

    public class IapVerification : MonoBehaviour {

    	public static IapVerification Instance;
        [HideInInspector]
        public bool DoCancelRequest = false;
 
        private const string verifyReceiptEP = "/prod/iap";

	    /// <summary>
	    /// Keeps the first registered component as Instance.
	    /// </summary>
	    public void Init () {
	        if (Instance == null) {
	            Instance = this;
	        }
	    }

	    public void Verify(Product p, Action<bool> callback) {
            // The receipt's "Payload" field is itself JSON. GetAndroidPurchaseToken decodes it and
            // then decodes the "json" string inside it to reach purchaseToken.
            Hashtable receiptPayload = global::MiniJSON.jsonDecode(p.receipt) as Hashtable;


            string purchaseData = receiptPayload["Payload"].ToString();
            purchaseData = GetAndroidPurchaseToken(purchaseData);

            StartCoroutine(VerifyCR( p.definition.storeSpecificId, purchaseData, callback ));
	    }

	    public void Verify(string productId, string purchaseData, Action<bool> callback) {
	        StartCoroutine(VerifyCR(productId, purchaseData, callback) );
	    }

	    IEnumerator VerifyCR(string productId, string purchaseData, Action<bool> callback) {
	        // With verification switched off, every purchase is reported valid and no request is
	        // sent.
	        if (global::GameConstants.ints["IAP_VERIFICATION_ENABLED"] == 0) {
	            Analytics.Basic_Event("IapValidation_Disabled");
	            callback(true);
	            yield break;
	        }
	        // Setting DoCancelRequest while the request is in flight drops the response, and the
	        // callback is then never invoked.
	        DoCancelRequest = false;
	        
	        Sony.SonyLog.Log(this, "Now verifying purchase of " + productId + " with receipt:\n" + purchaseData);
	        
	        string platform = string.Empty;
	        platform = "google";

	        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
	        // Whole seconds since the Unix epoch as a decimal string. The same string is both
	        // hashed and sent, so the server can recompute the signature.
	        String cur_time = ((int)(System.DateTime.UtcNow - epochStart).TotalSeconds).ToString();

	        string body = "{" + 
	            "\"signature\":\"" + GenerateSignature(purchaseData, cur_time) + "\"," +
	            "\"time\":\"" + cur_time + "\"," +
	            "\"platform\":\"" + platform + "\"," +
	            "\"receipt\":\"" + purchaseData + "\"," +
	            "\"productId\":\"" + productId + "\"" +
	            "}";

	        byte[] encodedBody = Encoding.ASCII.GetBytes(body);

	        Sony.SonyLog.Log(this, "Verification request body:\n" + body);

	        Dictionary<string, string> headers = new Dictionary<string, string>();
	        headers.Add("Content-Type", "application/json");
	        WWW request = new WWW(global::Sony.Keys.LAMBDA_INVOC_URL + verifyReceiptEP, encodedBody, headers);
	        yield return request;

	        if (DoCancelRequest) {
	            yield break;
	        }

            Sony.SonyLog.Log(this, "Verification raw response:\n" + request.text);
	        Hashtable response = global::MiniJSON.jsonDecode(request.text) as Hashtable;
	        
            // A result of 0, or a missing result field, since Convert.ToInt32 turns null into 0,
            // counts as a failure.
            if (Convert.ToInt32(response["result"]) == 0) {
                Sony.SonyLog.Warning(this, "Received a failed verification response for product purchase: " + productId + "\nFull response: " + request.text);
                callback(false);
                yield break;
            }

	        string rSig = response["signature"].ToString();
	        string rTime = response["time"].ToString();
	        string rTransactionId = response["transactionId"].ToString();
            // The server signs transactionId + productId with its own time, through the same hash
            // scheme as the request.
            if (!VerifySignature(rTime, rTransactionId, productId, rSig))
            {
                Sony.SonyLog.Log(this, "Incoming IAP verification message's signature did not validate.");
                callback(false);
                yield break;
            }
            int purchaseState = Convert.ToInt32(response["purchaseState"]);
	        // Only a purchaseState of 0 is reported as a valid purchase.
	        callback(purchaseState == 0);
	    }

	    /// <summary>
	    /// Returns null when the outer payload has no "json" field or the inner JSON has no
	    /// purchaseToken. A null token is then sent as an empty receipt string.
	    /// </summary>
	    private string GetAndroidPurchaseToken(string receiptPayload)
	    {
	        var payload1 = global::MiniJSON.jsonDecode(receiptPayload) as Hashtable;
	        if (payload1 != null && payload1.ContainsKey("json")) {
	            string json = payload1["json"].ToString();
	            var payload = global::MiniJSON.jsonDecode(json) as Hashtable;
	            if (payload.ContainsKey("purchaseToken")) {
	                return payload["purchaseToken"].ToString();
	            }
	        }
	        return null;
	    }

	    private string GenerateSignature(string receipt, string time) {
	        byte[] inputBytes = Encoding.UTF8.GetBytes(receipt + Keys.LAMBDA_SEC_SIG + time);
	        byte[] hashBytes = new MD5CryptoServiceProvider().ComputeHash(inputBytes);
	        // Yields the 32-character lowercase hex form of the 16-byte MD5 digest.
	        return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
	    }

	    private bool VerifySignature(string time, string transactionId, string productId, string receivedSignature)
	    {
	        // Time strings shorter than five characters are rejected without being hashed.
	        if (time.Length < 5)
	        {
	            return false;
	        }

	        string generatedSig = GenerateSignature(transactionId + productId, time);
	        return generatedSig == receivedSignature;
	    }


   }
}
