/*
 * Shows a timed sale button whose tap fires the named analytics event from the sale config. Awake
 * hides it at zero scale until the config is loaded, then Setup shows it, checks the sale is still
 * valid and starts a once-per-second countdown. A purchase counter kept in PlayerPrefs is reset
 * whenever the sale id changes. OnSalePurchased raises the counter when a matching product is
 * fulfilled, and the button deactivates once the counter reaches the sale's purchase limit.
 */
using UnityEngine;
using System.Collections;
using QuameVio.Purchasing;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class IamSaleButton : MonoBehaviour {
	[SerializeField]
	Text timerLabel;
	string iamTrigger;

	// Use this for initialization
	void Awake () {
		// Zero scale keeps the button invisible until Setup has decided whether it should appear.
		transform.localScale = Vector3.zero;
		if (GameConstants.ConstantsLoaded) {
			Setup();
		} else {
			GameConstants.ConstantsLoadedEvent += Setup;
		}
	}
	
	void Setup() {
		transform.localScale = Vector3.one;
		// Unsubscribing makes Setup run once even when it was reached through the load event.
		GameConstants.ConstantsLoadedEvent -= Setup;
        if (GameConstants.iamSaleInfo == null) {
            LogIt.Error(this, "null iamSaleInfo");
            if (gameObject != null) {
                gameObject.SetActive(false);
            }
            return;
        }
		//Reset purchase amount when server-side dynamic IAM saleId changes
		string currentSaleId = GameConstants.iamSaleInfo.saleId;
		// An empty sale id never resets the counter, so the stored purchase count carries over.
		if( !string.IsNullOrEmpty(currentSaleId) && currentSaleId != PlayerPrefs.GetString("Sony_IamSaleID", string.Empty)){
			PlayerPrefs.SetString("Sony_IamSaleID", currentSaleId);
			PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 0);
		}
		iamTrigger = GameConstants.iamSaleInfo.triggerName;
		int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		// With no message ready for the trigger, the button is deactivated before any other check
		// runs.
		if (SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger, null) == null) {
			gameObject.SetActive(false);
			LogIt.Warn(this, "no IAM ready to show for Sale trigger. Not showing button.");
			return;
		}
		// Any one of these conditions hides the button: a missing or non "iam." trigger, no sale
		// SKU, the purchase limit reached, no network, or an end date already past.
		bool shouldDisable = string.IsNullOrEmpty(iamTrigger) ||
			!iamTrigger.Contains("iam.") ||
				string.IsNullOrEmpty(GameConstants.iamSaleInfo.saleSku) ||
				purchasedAmount >= GameConstants.iamSaleInfo.maxPurchases ||
				Application.internetReachability == NetworkReachability.NotReachable ||
				GameConstants.iamSaleInfo.endDate < DateTimeOffset.Now;
		
		if (shouldDisable && gameObject != null) {
			gameObject.SetActive(false);
			return;
		}
		GetComponentInChildren<Button>().onClick.AddListener(ShowIAM);
		StartCoroutine(Countdown());
	}

	IEnumerator Countdown() {
		while (gameObject.activeSelf) {
			TimeSpan timeLeft = GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now;
			// Whole days are folded into the hour field, so 1 day, 2 hours, 5 minutes and 9
			// seconds displays as "26:05:09".
			timerLabel.text = GetDoubleDigitString(timeLeft.Hours + timeLeft.Days * 24) + ":" + GetDoubleDigitString(timeLeft.Minutes) + ":" + GetDoubleDigitString(timeLeft.Seconds);
			
			if (timeLeft.TotalSeconds <= 0) {
				gameObject.SetActive(false);
				yield break;
			}
			yield return new WaitForSeconds (1f);
		}
	}

	public void ShowIAM () {
		int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		// The limit is checked again on tap, because purchases may have happened since Setup ran.
		if (purchasedAmount < GameConstants.iamSaleInfo.maxPurchases) {
			Sony.Analytics.SwrveNamedEvent(iamTrigger, null);
		} else {
			gameObject.SetActive(false);
		}
	}
	
	void OnSalePurchased(Product p) {
		// Matching is by substring, so any product id that contains the sale SKU counts toward the
		// limit.
		if (!p.definition.id.Contains(GameConstants.iamSaleInfo.saleSku)) {
			return;
		}
		int currAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		currAmount++;
		PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", currAmount);
		if (currAmount >= GameConstants.iamSaleInfo.maxPurchases) {
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The purchase handler is attached only while the button is enabled, so fulfilments made while
	/// it is inactive are not counted here.
	/// </summary>
	void OnEnable() {
		PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
	}
	
	void OnDisable() {
		PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
	}
	
	/// <summary>
	/// Pads values below ten with a leading zero, for example 7 becomes "07".
	/// </summary>
	string GetDoubleDigitString(int input) {
		if (input < 10) {
			return "0" + input.ToString();
		}
		return input.ToString();
	}
}
