/*
 * Routes player saves and loads through a lazily created WheelPopDynamoDB component, and runs web
 * requests as coroutines on a hidden helper component. Each public method wraps the caller's
 * callback. Saves log their result. Loads collapse four result flags into one outcome and echo the
 * id back. The CDN call parses a JSON list into parallel URL and timestamp arrays. The photo call
 * asks a backend for a photo location, then downloads it into a texture. Both host objects are
 * made on first use and kept across scene loads.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System.Text;
using System;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{
    public class SonyBackendRunner
    {		
		private static SonyBackendRunnerHelper m_sonyBackendRunnerHelper;
		private static WheelPopDynamoDB m_dynamoDB;
		
		/// <summary>
		/// Made on first access and marked DontDestroyOnLoad, so coroutines started on it keep
		/// running through scene changes; static methods cannot start coroutines themselves.
		/// </summary>
		private static SonyBackendRunnerHelper sonyBackendRunnerHelper
		{
			get
			{
				if (m_sonyBackendRunnerHelper == null)
				{
					var backendRunnerGameobject = new GameObject ("SonyBackendRunner");
					m_sonyBackendRunnerHelper = backendRunnerGameobject.AddComponent<SonyBackendRunnerHelper> ();
					GameObject.DontDestroyOnLoad (backendRunnerGameobject);
				}
				
				return m_sonyBackendRunnerHelper;
			}
		}
		

		/// <summary>
		/// Same lazy pattern as the helper: one GameObject hosts the DynamoDB component and
		/// survives scene loads.
		/// </summary>
		private static WheelPopDynamoDB dynamoDB
		{
			get
			{
				if (m_dynamoDB == null)
				{
					var dynamoGameObject = new GameObject ("AWS-DynamoDB");
					m_dynamoDB = dynamoGameObject.AddComponent<WheelPopDynamoDB> ();
					GameObject.DontDestroyOnLoad (dynamoGameObject);
				}
				
				return m_dynamoDB;
			}
		}
		
		
		/// <summary>
		/// The callback is optional; the AWS result is logged either way before being forwarded.
		/// </summary>
		public static void SavePlayerData (PlayerData playerData, Action<bool> callback = null)
		{
			Action<bool> awsCallback = delegate(bool success) {
				DebugLogger.Log ("AWS SAVE SUCCESS: " + success);
				if (callback != null) {
					callback (success);
				}
			};

			dynamoDB.SavePlayer (awsCallback, playerData);
		}
		/// <summary>
		/// Five-argument delegate, used by GetPlayerData because it reports four results plus the
		/// requested id.
		/// </summary>
		public delegate void Action<T1,T2,T3,T4,T5>(T1 p1,T2 p2,T3 p3,T4 p4,T5 p5);

		public static void GetPlayerData (string facebookId, Action<bool, bool, bool, PlayerData, string> callback)
		{
			// Flags are tested in the order success, notFound, isCorrupted, so if several were set
			// only the first counts. The caller therefore sees at most one true flag, and gets a
			// player only on success.
			Action<bool, bool, bool, PlayerData> awsCallback = delegate(bool success, bool notFound, bool isCorrupted, PlayerData loadedPlayer) {
				if (success) {
					callback (true, false, false, loadedPlayer, facebookId);
				} else if (notFound) {
					callback (false, true, false, null, facebookId);
				} else if (isCorrupted) {
					callback (false, false, true, null, facebookId);
				} else {
					callback (false, false, false, null, facebookId);
				}
			};

			dynamoDB.LoadPlayerByPlayerId (awsCallback, facebookId);
		}
		
		static string contentURL = "https://cdn.games-content.example/games/wheelpop/en-us/content/TALTETRO.json";
		
		public static void GetUrlsFromCDN (Action<bool, string[], int[]> callback)
		{
			sonyBackendRunnerHelper.StartCoroutine (GetUrlsFromCDNCoroutine (callback));
		}
		
		/// <summary>
		/// Every failure, whether a network error, an empty body, or a missing or non-list key,
		/// ends in (false, null, null).
		/// </summary>
		static IEnumerator GetUrlsFromCDNCoroutine (Action<bool, string[], int[]> callback)
		{
			WWW request = new WWW (contentURL);
			yield return request;
			
			if (!string.IsNullOrEmpty (request.error)) {
				if (callback != null) {
					callback (false, null, null);
				}
				yield break;
			}
			
			if (string.IsNullOrEmpty (request.text)) {
				if (callback != null) {
					DebugLogger.LogError ("TalteTro response error: response text is either empty or null.");
					callback (false, null, null);
				}
				yield break;
			}
			
			var response = Json.Deserialize (request.text) as Dictionary<string, object>;
			if (response != null && response.ContainsKey ("TALTETRO")) {
				var dataItems = response ["TALTETRO"] as List<System.Object>;
				
				if (dataItems == null) {
					if (callback != null) {
						DebugLogger.LogError ("TalteTro content error.");
						callback (false, null, null);
					}
					yield break;
				}

				// Parallel arrays: slot i of both comes from the same entry, so two entries give
				// [url0, url1] and [mod0, mod1].
				string[] urlArray = new string[dataItems.Count];
				int[] lastModArray = new int[dataItems.Count];
				
				int index = 0;
				
				foreach (var item in dataItems) {
					var dataItem = item as Dictionary<string,object>;
					
					string url = dataItem ["CDNURL"] as string;
					// Convert.ToInt32 accepts whatever boxed number the parser produced, and
					// throws if the value is outside int range.
					int lastMod = System.Convert.ToInt32 (dataItem ["lastModifiedOn"]);
					
					urlArray [index] = url;
					lastModArray [index] = lastMod;
					index++;
				}

				if (callback != null) {
					callback (true, urlArray, lastModArray);
				}
				
				yield break;
			}
			
			// Reached when the body is not a JSON object or has no TALTETRO key.
			if (callback != null) {
				DebugLogger.LogError ("TalteTro response does not contain TALTETRO key.");
				callback (false, null, null);
			} else {
				DebugLogger.LogError ("Callback not registered.");
			}
		}
		
		public static void GetFacebookPhoto (string facebookId, Action<bool,Texture2D> callback)
		{
			sonyBackendRunnerHelper.StartCoroutine (GetFacebookPhotoCoroutine (facebookId, callback));
		}
		
		/// <summary>
		/// Two requests in sequence. The first sends the token, id and width to the backend, which
		/// replies with a location. The second downloads that location.
		/// </summary>
		static IEnumerator GetFacebookPhotoCoroutine (string facebookId, Action<bool,Texture2D> callback)
		{
			var width = 100;
			var accessToken = AccessToken.CurrentAccessToken.TokenString;
			// Built by concatenation, so a width of 100 ends the body with "width":100}.
			var body = "{\"accessToken\":\"" + accessToken + "\",\"facebookid\":\"" + facebookId + "\",\"width\":" + width + "}";
			var encodedBody = Encoding.ASCII.GetBytes (body);
			
			// Passing a byte body makes WWW send a POST rather than a GET.
			var urlRequest = new WWW ("https://api.backend.example/prod/getplayerfacebookphoto", encodedBody);
			
			yield return urlRequest;
			
			if (string.IsNullOrEmpty (urlRequest.error)) {
				GetFacebookPhotoURLResponse response = FullInspector.SerializationHelpers.DeserializeFromContent<GetFacebookPhotoURLResponse,FullInspector.JsonNetSerializer> (urlRequest.text);
				
				if (response != null) {
					var facebookPhotoRequest = new WWW (response.location);
					
					yield return facebookPhotoRequest;
					
					if (string.IsNullOrEmpty (facebookPhotoRequest.error)) {
						// The 128x128 size is only initial; LoadImageIntoTexture replaces it with
						// the downloaded image's dimensions.
						Texture2D image = new Texture2D (128, 128, TextureFormat.RGB24, false);
						facebookPhotoRequest.LoadImageIntoTexture (image);
						if (callback != null) {
							callback (true, image);
						}
					} else if (callback != null) {
						callback (false, null);
					}
					
				}	
				
			} else if (callback != null) {
				callback (false, null);
			}
			
		}
		
		/// <summary>
		/// Shape of the backend's JSON reply; only location is read.
		/// </summary>
		public class GetFacebookPhotoURLResponse
		{
			public bool image;
			public string location;
		}
    }
}
