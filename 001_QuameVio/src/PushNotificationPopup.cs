/*
 * Fills the popup from a push-notification payload and wires its buttons for one of two layouts. A
 * "coins" entry takes priority over "deeplink": it shows the coin amount, hides the deeplink panel
 * and the close button, and makes accept run CloseClicked. A "deeplink" entry instead shows the
 * message panel, hides the coin panel and makes accept run AcceptClicked. The callbacks passed in
 * are stored in public fields and read at click time, and Reset runs first so panels hidden by an
 * earlier payload appear again.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

public class PushNotificationPopup : AnimatorPopup
{
    [SerializeField]
    private Text titleLabel;
    [SerializeField]
    private Text rewardMessageLbl;
    [SerializeField]
    private Text deeplinkMessageLbl;
    [SerializeField]
    private Text coinsAmountLabel;
    [SerializeField]
    private Button acceptButton;
    [SerializeField]
    private Button closeButton;

    public Action onDeeplinkClicked;
    public Action onNotificationEnded;
    public Action onClosePopup;


    private int coinRewardAmount;


    public void ShowPushRewards(Dictionary<string, object> pushInfo, Action onEnded, Action onClose)
    {
        Reset();

        onNotificationEnded = onEnded;
        onClosePopup = onClose;
        // Removing before adding keeps a popup shown more than once from stacking close listeners,
        // which would run the callbacks once per extra listener.
        closeButton.onClick.RemoveListener(CloseClicked);
        closeButton.onClick.AddListener(CloseClicked);

        acceptButton.GetComponentInChildren<Text>().text = pushInfo.ContainsKey("confirmButton") ? pushInfo["confirmButton"].ToString() : "OKAY";  

        if (pushInfo.ContainsKey("coins"))
        {
            acceptButton.onClick.AddListener(CloseClicked);
            titleLabel.text = pushInfo.ContainsKey("title") ? pushInfo["title"].ToString() : "FREE COINS";
            if(pushInfo.ContainsKey("content"))
            {
                rewardMessageLbl.text = pushInfo["content"].ToString();
            }
            else
            {
                rewardMessageLbl.text = "Have some coins on us!";
            }
            // The value must be convertible to int; a boxed 250 or the string "250" both give 250
            // and display as "250".
            coinRewardAmount = Convert.ToInt32(pushInfo["coins"]);
            coinsAmountLabel.text = coinRewardAmount.ToString();
            deeplinkMessageLbl.transform.parent.gameObject.SetActive(false);
            // With the close button hidden, accept is the only way out, and it runs both callbacks
            // through CloseClicked.
            closeButton.gameObject.SetActive(false);
        }
        else if (pushInfo.ContainsKey("deeplink"))
        {
            acceptButton.onClick.AddListener(AcceptClicked);
            // The lambda captures pushInfo, so the link is read from the dictionary only when
            // accept is clicked.
            onDeeplinkClicked = () => { Sony.Deeplinks.Process(pushInfo["deeplink"].ToString()); };
            titleLabel.text = pushInfo.ContainsKey("title") ? pushInfo["title"].ToString() : "SPECIAL EVENT";
            if (pushInfo.ContainsKey("content"))
            {
                deeplinkMessageLbl.text = pushInfo["content"].ToString();
            }
            else
            {
                deeplinkMessageLbl.text  = "We've got something for you to check out!";
            }
            coinsAmountLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    private void AcceptClicked()
    {
        // This path runs the deeplink and onClosePopup but never onNotificationEnded.
        onDeeplinkClicked();
        onClosePopup();
        acceptButton.onClick.RemoveListener(AcceptClicked);
    }

    private void CloseClicked()
    {
        if(onNotificationEnded != null)
        {
            onNotificationEnded();
        }
        if(onClosePopup != null)
        {
            onClosePopup();
        }
        // Both accept listeners are removed; the close button keeps its listener, which
        // ShowPushRewards removes before adding it again.
        acceptButton.onClick.RemoveListener(CloseClicked);
        acceptButton.onClick.RemoveListener(AcceptClicked);
    }

    private void Reset()
    {
        deeplinkMessageLbl.transform.parent.gameObject.SetActive(true);
        closeButton.gameObject.SetActive(true);
        coinsAmountLabel.transform.parent.gameObject.SetActive(true);
    }
}
