/*
 * Keeps gifts delivered by a notification response until the game claims them, and sends one
 * analytics event per gift as they arrive. OnNotificationResponse stores the gift array and raises
 * a ready flag. IsGiftReady reports that flag, and ClaimGift hands the array out once and lowers
 * it. The file also finds or creates persistent WheelPopDynamoDB and ZallaVanSocialService
 * components on demand, and defines PlayerGift, the gift record.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.ServerService;

namespace QuameVio.ZallaVan
{
    public class FacebookNotificationService : MonoBehaviour
    {
        private const string notificationCoinsEndpoint = "";

        private bool m_isGiftReady;

        private PlayerGift[] m_gifts;

        private static WheelPopDynamoDB m_dynamoDB;
        private static WheelPopDynamoDB dynamoDB
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null, so a
                // lost instance is searched for again. A new object is created and kept across
                // scene loads only if no active one is found.
                if (m_dynamoDB == null)
                {
                    m_dynamoDB = FindObjectOfType<WheelPopDynamoDB>();
                    if (m_dynamoDB == null)
                    {
                        var go = new GameObject("AWS-DynamoDB");
                        m_dynamoDB = go.AddComponent<WheelPopDynamoDB>();
                        DontDestroyOnLoad(go);
                    }
                }
                return m_dynamoDB;
            }
        }

        private static ZallaVanSocialService m_socialService;
        private static ZallaVanSocialService socialService
        {
            get
            {
                if (m_socialService == null)
                {
                    m_socialService = FindObjectOfType<ZallaVanSocialService>();
                    if (m_socialService == null)
                    {
                        var go = new GameObject("ZallaVanSocialService");
                        m_socialService = go.AddComponent<ZallaVanSocialService>();
                        DontDestroyOnLoad(go);
                    }
                }
                return m_socialService;

            }
        }

        public bool IsGiftReady { get { return m_isGiftReady && m_gifts != null; } }

        public PlayerGift[] ClaimGift()
        {
            if (!m_isGiftReady || m_gifts == null)
            {
                return null;
            }

            // Only the flag is cleared and m_gifts keeps the array, so a second call returns null
            // until a new response arrives.
            m_isGiftReady = false;

            Sony.Analytics.Basic_Event("receivedFbGift");
            return m_gifts;
        }

        private void OnNotificationResponse(bool receivedGift, PlayerGift[] gifts)
        {
            if (receivedGift)
            {
                int total = 0;
                for(int i = 0; i < gifts.Length; i++)
                {
                    PlayerGift gift = gifts[i];
                    DebugLogger.Log("Received gift for: " + gift.description + " | " + gift.type + " | " + gift.amount);
                    if(gift.type == "coins")
                    {
                        total = total + gift.amount;
                    }
                    //Create Analytics
                    string action = "Unknown";
                    // A gift without a code is reported with the action "Unknown".
                    if (gifts[i] != null && !string.IsNullOrEmpty(gifts[i].code))
                    {
                        action = gifts[i].code;
                    }
                    int amount = 0;
                    if(gifts[i] != null && gifts[i].amount > 0)
                    {
                        amount = gifts[i].amount;
                    }
                    Dictionary<string, object> giftInfo = new Dictionary<string, object>()
                    {
                        {"action", action},
                        {"amount", gifts[i].amount}
                    };
                    Sony.Analytics.Custom_Event("notificationGiftReceived", giftInfo);
                }
    
                // Set after the loop, this replaces any earlier unclaimed array. A response
                // without a gift leaves the stored gifts and the flag unchanged.
                m_isGiftReady = true;
                m_gifts = gifts;
            }
            else
            {
                DebugLogger.Log("No gift found.");
            }
        }
    }
}

public class PlayerGift
{
    public int amount;
    /// <summary>
    /// Fields keep these defaults when a value is not set; the default code matches the fallback
    /// analytics action.
    /// </summary>
    public string description = "default";
    public string code = "Unknown";
    public string type = "default";
}
