/*
 * Client for a player-to-player mailbox served over HTTP POST. Each public method starts a
 * coroutine that builds a hand-written JSON body and signs it with an MD5 hash of an ID, a shared
 * secret and the current Unix time. The coroutine posts the body and reports success through a
 * callback. Fetching messages also checks that the response carries a signature made the same way
 * from its own time and player ID. The coroutines run on the static Instance that Start sets, so
 * calls need Start to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace Sony
{
  public class PlayerMessaging : MonoBehaviour
  {
    public static PlayerMessaging Instance { get; private set; }

    private const string getMessagesEP = "/prod/getmessages";
    private const string sendMessageEP = "/prod/sendplayermessage";
    private const string deleteMessageEP = "/prod/deletemessage";

    private static System.Action<bool, PlayerMessage[]> onGetMailboxResponse;
    private static System.Action<bool> onSendMessageResponse;
    private static System.Action<bool> onDeleteMessageResponse;

    /// <summary>
    /// Seconds since the Unix epoch in UTC, truncated to an int and rendered as a decimal string;
    /// each read takes the clock afresh.
    /// </summary>
    private string currentTime
    {
      get
      {
        DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        TimeSpan diff = DateTime.UtcNow - origin;
        return ((int)diff.TotalSeconds).ToString();
      }
    }

    private void Start()
    {
      SonyLog.Log(this, "PRODUCTION: PlayerMessaging is using the LIVE environment");
      // The first instance to start keeps the static reference; later ones leave it unchanged.
      if (Instance == null) { Instance = this; }
    }

    // MAILBOX FUNCTIONS CALLED BY INPUTS
    public void GetInbox(System.Action<bool, PlayerMessage[]> callback, string playerId)
    {
      PlayerMessaging.Instance.StartCoroutine(GetMailboxCR(callback, playerId, true));
    }
    public void GetOutbox(System.Action<bool, PlayerMessage[]> callback, string playerId)
    {
      PlayerMessaging.Instance.StartCoroutine(GetMailboxCR(callback, playerId, false));
    }

    /// <summary>
    /// isInbox chooses which side's messages come back. The bool is written with its C# ToString,
    /// so the body holds "True" or "False" in quotes.
    /// </summary>
    private IEnumerator GetMailboxCR(System.Action<bool, PlayerMessage[]> callback, string playerId, bool getInbox)
    {
      string signature = GenerateSignature(currentTime, playerId);
      string body =
          "{"
          + "\"signature\":\"" + signature
          + "\",\"playerId\":\"" + playerId
          + "\",\"isInbox\":\"" + getInbox
          + "\",\"time\":\"" + currentTime
          + "\"}";

      // The body is posted as ASCII bytes with a JSON content type.
      byte[] encodedBody = Encoding.ASCII.GetBytes(body);
      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add("Content-Type", "application/json");

      WWW request = new WWW(Keys.LAMBDA_INVOC_URL + getMessagesEP, encodedBody, headers);
      yield return request;

      SonyLog.Log(this, "Request: " + body + "\nResponse: " + request.text);

      // Error or response check
      if (HasErrors(request)) { callback(false, null); yield break; }
      // Transport or Lambda errors are checked first, then missing fields or a bad signature; any
      // failure gives the callback false and no array.
      if (!IsGetMessagesResponseValid(request)) { callback(false, null); yield break; }

      // Read the response
      Hashtable jsonHash = MiniJSON.jsonDecode(request.text) as Hashtable;
      ArrayList jsonMessages = jsonHash["messages"] as ArrayList;

      // Parse the elements from that array
      PlayerMessage[] messages = new PlayerMessage[jsonMessages.Count];
      for (int i = 0; i < jsonMessages.Count; ++i)
      {
        // Each array element is turned back into text and decoded again, so each message is
        // expected to arrive as a JSON string.
        Hashtable jsonMessage = MiniJSON.jsonDecode(jsonMessages[i].ToString()) as Hashtable; // Convert each element to a hashtable
        messages[i].idMessage = jsonMessage["idMessage"].ToString();
        messages[i].idFrom = getInbox ? jsonMessage["idFrom"].ToString() : playerId; // Can infer player id if it's the outbox
        messages[i].idTo = getInbox ? playerId : jsonMessage["idTo"].ToString(); // Can infer player id if it's the inbox
        // Every backslash is removed from the message text, so a\"b becomes a"b.
        messages[i].message = jsonMessage["message"].ToString().Replace("\\", string.Empty);
      }

      // Return the array with these messages
      callback(true, messages);
    }


    public void SendPlayerMessage(System.Action<bool> callback, List<string> toPlayerIds, string fromPlayerId, string message)
    {
      PlayerMessaging.Instance.StartCoroutine(SendPlayerMessageCR(callback, toPlayerIds, fromPlayerId, message));
    }

    private IEnumerator SendPlayerMessageCR(System.Action<bool> callback, List<string> toPlayerIds, string fromPlayerId, string message)
    {
      // toPlayerIds becomes a JSON array and message a quoted, escaped JSON string, which is why
      // neither is wrapped in extra quotes in the body.
      string toIDs = JsonConvert.SerializeObject(toPlayerIds);
      string messageAsJson = MiniJSON.jsonEncode(message);
      // Sending signs the sender's ID.
      string signature = GenerateSignature(currentTime, fromPlayerId);
      string body =
          "{"
          + "\"signature\":\"" + signature
          + "\",\"toPlayerIds\":" + toIDs
          + ",\"fromPlayerId\":\"" + fromPlayerId
          + "\",\"message\":" + messageAsJson
          + ",\"time\":\"" + currentTime
          + "\"}";

      byte[] encodedBody = Encoding.ASCII.GetBytes(body);
      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add("Content-Type", "application/json");

      WWW request = new WWW(Keys.LAMBDA_INVOC_URL + sendMessageEP, encodedBody, headers);
      yield return request;

      SonyLog.Log(this, "AWS call sent to: " + request.url + "\nRequest: " + body + "\nResponse: " + request.text);
      if (HasErrors(request)) { callback(false); yield break; }

      // PARSE THE RESPONSE
      Hashtable jsonHash = MiniJSON.jsonDecode(request.text) as Hashtable;
      // Success means at least one ID came back in completedRequests, and an empty list reports
      // false. This response gets no signature check.
      ArrayList jsonCompletedIDs = jsonHash["completedRequests"] as ArrayList;
      string[] completedIds = new string[jsonCompletedIDs.Count];
      for (int i = 0; i < jsonCompletedIDs.Count; ++i) { completedIds[i] = jsonCompletedIDs[i].ToString(); }
      if (completedIds.Length == 0) { callback(false); } else { callback(true); }
    }

    public void DeleteMessage(System.Action<bool> callback, string playerId, string messageId, bool isInbox, bool doDeleteOtherCopy = false)
    {
      PlayerMessaging.Instance.StartCoroutine(DeleteMessageCR(callback, playerId, messageId, isInbox, doDeleteOtherCopy));
    }

    private IEnumerator DeleteMessageCR(System.Action<bool> callback, string playerId, string messageId, bool isInbox, bool doDeleteOtherCopy = false)
    {
      // Deletion signs the message ID rather than the player ID.
      string signature = GenerateSignature(currentTime, messageId);
      string body =
            "{"
          + "\"signature\":\"" + signature
          + "\",\"playerId\":\"" + playerId
          + "\",\"messageId\":\"" + messageId
          + "\",\"isInbox\":\"" + isInbox
          + "\",\"doDeleteOtherCopy\":\"" + doDeleteOtherCopy
          + "\",\"time\":\"" + currentTime
          + "\"}";

      byte[] encodedBody = Encoding.ASCII.GetBytes(body);
      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add("Content-Type", "application/json");
      WWW request = new WWW(Keys.LAMBDA_INVOC_URL + deleteMessageEP, encodedBody, headers);
      yield return request;

      SonyLog.Log(this, "AWS call sent to: " + request.url + "\nRequest: " + body + "\nResponse: " + request.text);

      /* Look for errors, debug if any are found */
      if (HasErrors(request)) { callback(false); yield break; }

      /* Nothing to check if deletion was successful */
      callback(true);
    }

    // MAILBOX AWS RESPONSE CHECKS
    private bool HasErrors(WWW www)
    {
      /* On failure of post, some kind of error will be sent */
      if (!string.IsNullOrEmpty(www.error))
      {
        // A non-empty WWW error means the request itself failed, and the body is not examined.
        SonyLog.Error(this, "PlayerMessaging WWW error: " + www.error);
        return true;
      }

      /* Every AWS lambda has the potential to have either Error and/or ErrorMessage */
      Hashtable jsonHash = MiniJSON.jsonDecode(www.text) as Hashtable;
      // An "error" key is only logged and does not fail the call. Only a transport error or the
      // text "errorMessage" anywhere in the body returns true.
      if (jsonHash != null && jsonHash.ContainsKey("error")) { SonyLog.Error(this, "PlayerMessaging error in response: " + jsonHash["error"].ToString()); }

      /* Every ERROR from AWS has this content. Directly check the text in case the Has_() fails */
      if (www.text.Contains("errorMessage"))
      {
        SonyLog.Error(this, "PlayerMessaging Lambda failure. Full response: " + www.text);
        return true;
      }

      /* If we're still here, there are no issues, return false */
      return false;
    }

    /// <summary>
    /// Requires the signature, time, playerId and messages keys, then recomputes the signature from
    /// the response's own time and playerId.
    /// </summary>
    private bool IsGetMessagesResponseValid(WWW www)
    {

      // Essentially, if a returned key returns nothing, then the request was bad and must error out.
      Hashtable jsonHash = MiniJSON.jsonDecode(www.text) as Hashtable;

      // always exist
      if (!jsonHash.ContainsKey("signature")) { SonyLog.Error(this, "Response does not contain element: signature"); return false; }
      if (!jsonHash.ContainsKey("time")) { SonyLog.Error(this, "Response does not contain element: time"); return false; }
      if (!jsonHash.ContainsKey("playerId")) { SonyLog.Error(this, "Response does not contain element: playerId"); return false; }

      if (!jsonHash.ContainsKey("messages")) { SonyLog.Error(this, "Response does not contain element: messages"); return false; }

      // Check signature
      if (!VerifySignature(jsonHash["time"].ToString(), jsonHash["playerId"].ToString(), jsonHash["signature"].ToString()))
      { SonyLog.Error(this, "Signature verification failed."); return false; }

      // If we made it this far, response seems to be mostly valid
      return true;
    }


    // SIGNATURE VERIFICATION
    private bool VerifySignature(string time, string playerId, string receivedSignature)
    {
      // Will never be this short. Probably an empty response.
      if (time.Length < 5) { return false; }

      // A time string under five characters is rejected before hashing. The comparison is exact,
      // so the received signature must be lowercase hex with no separators.
      string generatedSignature = GenerateSignature(time, playerId);
      return (generatedSignature == receivedSignature);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of playerId, then the secret, then time, with nothing between them,
    /// and renders the MD5 as 32 lowercase hex digits; bytes AB 01 would become "ab01". Requests
    /// and response checks both use this, so the joining order must match the server's.
    /// </summary>
    private string GenerateSignature(string time, string playerId)
    {
      byte[] baseData = Encoding.UTF8.GetBytes(playerId + Keys.LAMBDA_SEC_SIG + time);
      byte[] hash = new MD5CryptoServiceProvider().ComputeHash(baseData);

      return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
    }



    /// <summary>
    /// A struct, so GetMailboxCR can fill the fields of new array elements in place without
    /// constructing them first.
    /// </summary>
    public struct PlayerMessage
    {
      public string idMessage;
      public string idFrom;
      public string idTo;
      public string message;
    }


  }
}
