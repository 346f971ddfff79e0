using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Thin wrapper over the Facebook SDK for hearts requests and profile pictures. The request data
	/// names the message type that GetReceivedMessages parses on the receiving side.
	/// </summary>
	public class FbService
	{
		public static readonly FbService instance = new FbService();

		const string SEND_HEARTS_TITLE = "Send Hearts";
		const string ASK_FOR_HEARTS_TITLE = "Ask for Hearts";
		const string HEART_SENT_MESSAGE = "Here is a Heart for you!";
		const string REQUEST_HEART_MESSAGE = "Could you send me a Heart?";
		const string SEND_LIFE_DATA = "SendLife";
		const string REQUEST_LIFE_DATA = "RequestLife";

		FbService() {}

		public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

		/// <summary>
		/// A null or empty id asks for the logged-in player's picture. The callback receives a null
		/// texture when the request fails or no picture exists.
		/// </summary>
		public void GetProfilePicture(string userId, Action<string, Texture2D> callback)
		{
			if (string.IsNullOrEmpty(userId) && AccessToken.CurrentAccessToken != null)
			{
				userId = AccessToken.CurrentAccessToken.UserId;
			}

			FB.API("/" + userId + "/picture?type=normal", HttpMethod.GET, delegate(IGraphResult res) {
				if (callback == null)
				{
					return;
				}
				var failed = !string.IsNullOrEmpty(res.Error) || res.Cancelled;
				callback(userId, failed ? null : res.Texture);
			});
		}

		public void SendHeartsToListOfFriends(List<string> userIds, FacebookDelegate<IAppRequestResult> callback)
		{
			FB.AppRequest(message: HEART_SENT_MESSAGE, to: userIds, data: SEND_LIFE_DATA, title: SEND_HEARTS_TITLE, callback: callback);
		}

		public void RequestLifeFromFriends(string[] userIds, FacebookDelegate<IAppRequestResult> callback)
		{
			FB.AppRequest(message: REQUEST_HEART_MESSAGE, to: userIds, data: REQUEST_LIFE_DATA, title: ASK_FOR_HEARTS_TITLE, callback: callback);
		}

		/// <summary>
		/// Lets the player pick among friends who play; no result is reported.
		/// </summary>
		public void AskFriendsForHearts()
		{
			var filters = new List<object> { "app_users" };
			FB.AppRequest(message: REQUEST_HEART_MESSAGE, filters: filters, data: REQUEST_LIFE_DATA, title: ASK_FOR_HEARTS_TITLE);
		}
	}
}
