/*
 * Sets the coin count shown in a confirm/cancel popup's localized description and re-renders that
 * text whenever the popup's intro animation begins.
 */
using SwrveUnity.Messaging;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

public class DailySpinAreYouSurePopup : ConfirmCancelPopup
{
	[SerializeField]
	TextWithFieldLocalizer description;
	
	float nextUpdate;
	
	public void SetValue(int maxCoins)
	{
		description.fields[1] = "" + maxCoins;
		description.PushRefresh();
	}

	protected override void OnIntroStart()
	{
		base.OnIntroStart();
		description.PushRefresh();
		
	}
}
