using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Push messages sent to one other player (by Swrve user id) through the game's backend, when a
/// life is sent to or asked of a friend. Fire and forget: the outcome is only logged.
/// </summary>
public class TransactionalNotifications : MonoBehaviour
{
	private const string sendPushEP = "/prod/sendpush";

	private static TransactionalNotifications instance;

	public void Init()
	{
		if (instance != null) { return; }
		instance = this;
	}

	public static void Send_HeartSent(string toSwrveId, string senderName)
	{
		Send(toSwrveId, "heartSent", senderName + " sent you a life!");
	}

	public static void Send_HeartRequested(string toSwrveId, string senderName)
	{
		Send(toSwrveId, "heartRequested", senderName + " is asking you for a life!");
	}

	private static void Send(string toSwrveId, string type, string message)
	{
		if (instance == null) { Sony.SonyLog.Error(null, "TransactionalNotifications is not initialized; dropping " + type); return; }
		if (string.IsNullOrEmpty(toSwrveId)) { Sony.SonyLog.Error(instance, "No recipient for " + type); return; }
		instance.StartCoroutine(instance.SendCR(toSwrveId, type, message));
	}

	private IEnumerator SendCR(string toSwrveId, string type, string message)
	{
		string time = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
		Dictionary<string, object> payload = new Dictionary<string, object>() {
			{ "signature", GenerateSignature(time, toSwrveId) },
			{ "toSwrveId", toSwrveId },
			{ "type", type },
			{ "message", message },
			{ "time", time }
		};
		string body = JsonConvert.SerializeObject(payload);

		Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
		WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + sendPushEP, Encoding.UTF8.GetBytes(body), headers);
		yield return request;

		if (!string.IsNullOrEmpty(request.error) || request.text.Contains("errorMessage"))
		{
			Sony.SonyLog.Error(this, "Transactional push " + type + " failed: " + (request.error ?? request.text));
		}
		else
		{
			Sony.SonyLog.Log(this, "Transactional push sent to: " + request.url + "\nRequest: " + body + "\nResponse: " + request.text);
		}
	}

	private static string GenerateSignature(string time, string id)
	{
		byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(id + Sony.Keys.LAMBDA_SEC_SIG + time));
		return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
	}
}
