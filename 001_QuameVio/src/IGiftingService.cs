using System;
using System.Collections.Generic;

/// <summary>
/// Lives sent between friends: gifts (a life) and gift requests (asking for one), kept for the
/// user set with SetUserId.
/// </summary>
public interface IGiftingService
{
	void SetUserId(string userId);

	void GetGifts(Action<bool, Gift[]> callback);
	void GetGiftRequests(Action<bool, GiftRequest[]> callback);
	void GetSentGifts(Action<bool, Gift[]> callback);
	void GetSentGiftRequests(Action<bool, GiftRequest[]> callback);

	void SendGift(string recipientId, Action<bool> callback);
	void SendGiftRequest(string recipientId, Action<bool> callback);

	void DeleteGift(string giftId, Action<bool> callback);
	void DeleteGiftRequest(string giftRequestId, Action<bool> callback);
	void DeleteGifts(List<string> giftIds);
	void DeleteGiftRequests(List<string> giftRequestIds);
}
