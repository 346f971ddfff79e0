/*
 * The four getters share GetMessages: it reads the inbox or outbox, keeps messages whose text
 * equals the kind, then ToGifts or ToGiftRequests maps them. Sends and deletes go through Send and
 * Delete, which check the mailbox, the user id and the target id before calling the backend.
 * SetUserId must come first, since every path passes m_userId. Callers' callbacks may be null;
 * Report and the onResult wrappers skip them.
 */
using System;
using System.Collections.Generic;
using Sony;

/// <summary>
/// Gifts and gift requests kept as player messages in the backend mailbox (Sony.PlayerMessaging):
/// the message text tells a gift from a request; received ones come from the inbox, sent ones from
/// the outbox. Without a mailbox every call reports failure.
/// </summary>
public class SonyGiftingService : IGiftingService
{
	/// <summary>
	/// The message text alone marks the kind. Matching is exact and case-sensitive, so "Gift"
	/// counts as neither kind.
	/// </summary>
	private const string GiftMessage = "gift";
	private const string GiftRequestMessage = "giftRequest";

	private string m_userId;

	public void SetUserId(string userId)
	{
		m_userId = userId;
	}

	public void GetGifts(Action<bool, Gift[]> callback)
	{
		GetMessages(true, GiftMessage, (success, messages) => Report(callback, success, ToGifts(messages)));
	}

	public void GetGiftRequests(Action<bool, GiftRequest[]> callback)
	{
		GetMessages(true, GiftRequestMessage, (success, messages) => Report(callback, success, ToGiftRequests(messages)));
	}

	public void GetSentGifts(Action<bool, Gift[]> callback)
	{
		GetMessages(false, GiftMessage, (success, messages) => Report(callback, success, ToGifts(messages)));
	}

	public void GetSentGiftRequests(Action<bool, GiftRequest[]> callback)
	{
		GetMessages(false, GiftRequestMessage, (success, messages) => Report(callback, success, ToGiftRequests(messages)));
	}

	public void SendGift(string recipientId, Action<bool> callback)
	{
		Send(recipientId, GiftMessage, callback);
	}

	public void SendGiftRequest(string recipientId, Action<bool> callback)
	{
		Send(recipientId, GiftRequestMessage, callback);
	}

	public void DeleteGift(string giftId, Action<bool> callback)
	{
		Delete(giftId, callback);
	}

	public void DeleteGiftRequest(string giftRequestId, Action<bool> callback)
	{
		Delete(giftRequestId, callback);
	}

	public void DeleteGifts(List<string> giftIds)
	{
		if (giftIds == null) { return; }
		// Each delete is sent without a callback, so a failed delete is not reported to anyone.
		for (int i = 0; i < giftIds.Count; i++) { Delete(giftIds[i], null); }
	}

	public void DeleteGiftRequests(List<string> giftRequestIds)
	{
		if (giftRequestIds == null) { return; }
		for (int i = 0; i < giftRequestIds.Count; i++) { Delete(giftRequestIds[i], null); }
	}

	private bool CanReachMailbox()
	{
		if (PlayerMessaging.Instance == null) { LogIt.Error(this, "No PlayerMessaging mailbox."); return false; }
		// An empty id fails like a missing one, so calls made before SetUserId report failure.
		if (string.IsNullOrEmpty(m_userId)) { LogIt.Error(this, "No user id set."); return false; }
		return true;
	}

	private void GetMessages(bool inbox, string kind, Action<bool, List<PlayerMessaging.PlayerMessage>> callback)
	{
		// This failure is reported synchronously, before any backend call, with a null list.
		if (!CanReachMailbox()) { callback(false, null); return; }

		Action<bool, PlayerMessaging.PlayerMessage[]> onResponse = (success, messages) =>
		{
			List<PlayerMessaging.PlayerMessage> matching = new List<PlayerMessaging.PlayerMessage>();
			if (messages != null)
			{
				for (int i = 0; i < messages.Length; i++)
				{
					// String == compares ordinally, so only an exact match with the kind text is
					// kept.
					if (messages[i].message == kind) { matching.Add(messages[i]); }
				}
			}
			// On failure the filtered list is dropped and null passed on, so ToGifts gives null. A
			// success with no matches gives an empty array.
			callback(success, success ? matching : null);
		};

		if (inbox) { PlayerMessaging.Instance.GetInbox(onResponse, m_userId); }
		else { PlayerMessaging.Instance.GetOutbox(onResponse, m_userId); }
	}

	private void Send(string recipientId, string kind, Action<bool> callback)
	{
		// The wrapper lets Send take a null callback while the backend always gets a delegate.
		Action<bool> onResult = success => { if (callback != null) { callback(success); } };
		if (!CanReachMailbox() || string.IsNullOrEmpty(recipientId)) { onResult(false); return; }
		// The recipient is wrapped in a one-element list, and the kind text is the message body.
		PlayerMessaging.Instance.SendPlayerMessage(onResult, new List<string>() { recipientId }, m_userId, kind);
	}

	private void Delete(string messageId, Action<bool> callback)
	{
		Action<bool> onResult = success => { if (callback != null) { callback(success); } };
		// An empty message id is refused here without reaching the backend, as in Send.
		if (!CanReachMailbox() || string.IsNullOrEmpty(messageId)) { onResult(false); return; }
		PlayerMessaging.Instance.DeleteMessage(onResult, m_userId, messageId, true);
	}

	private static Gift[] ToGifts(List<PlayerMessaging.PlayerMessage> messages)
	{
		if (messages == null) { return null; }
		Gift[] gifts = new Gift[messages.Count];
		for (int i = 0; i < messages.Count; i++)
		{
			// Id, sender and recipient are copied field by field. message keeps the kind text,
			// such as "gift".
			gifts[i] = new Gift() { id = messages[i].idMessage, senderId = messages[i].idFrom, recipientId = messages[i].idTo, message = messages[i].message };
		}
		return gifts;
	}

	private static GiftRequest[] ToGiftRequests(List<PlayerMessaging.PlayerMessage> messages)
	{
		if (messages == null) { return null; }
		GiftRequest[] requests = new GiftRequest[messages.Count];
		for (int i = 0; i < messages.Count; i++)
		{
			requests[i] = new GiftRequest() { id = messages[i].idMessage, senderId = messages[i].idFrom, recipientId = messages[i].idTo, message = messages[i].message };
		}
		return requests;
	}

	/// <summary>
	/// Shared by all four getters so that a null caller callback is skipped.
	/// </summary>
	private static void Report<T>(Action<bool, T> callback, bool success, T result)
	{
		if (callback != null) { callback(success, result); }
	}
}
