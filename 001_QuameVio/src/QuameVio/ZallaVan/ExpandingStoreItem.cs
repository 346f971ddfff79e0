/*
 * Displays one store entry: the matching coin icon, a flag animation state, the localized coin
 * amount, the store price for its SKU and optionally a booster icon. SetItemDisplay stores the
 * item and renders it. Purchase clicks are throttled and passed on through a static event that
 * every instance shares.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class ExpandingStoreItem : MonoBehaviour
	{
		#region Unity Bindings
		
		[SerializeField]
		Image[]		coinIcons;
		
		[SerializeField]
		Animator	flagging;
		
		[SerializeField]
		Text		coinAmount;
		
		[SerializeField]
		Button		purchaseButton;
		
		[SerializeField]
		Text		hardCurrencyCost;

		[SerializeField]
		Image[]      boosterItemImages;

		[SerializeField]
		Text         boosterItemQuantity;

		/// <summary>
		/// Static, so one service instance serves every store item; it must be assigned before
		/// ItemDisplay runs, because the price lookup reads it.
		/// </summary>
		public static ZALLAVANPurchaseService purchaseService;
		#endregion Unity Bindings

		#region Properties
		
		StoreItem myItem;
		
		/// <summary>
		/// Time.time before which further purchase clicks are ignored; it starts at 0, so the first
		/// click goes through.
		/// </summary>
		float nextClick;
		
		#endregion Properties

		#region Events
		
		/// <summary>
		/// Static event that every item raises with its own StoreItem, so one subscriber handles
		/// purchases from all items.
		/// </summary>
		public static Action<StoreItem> PurchasePressed;
		
		#endregion Events
		#region Unity Functions
		
		void OnEnable()
		{
			purchaseButton.onClick.AddListener(OnPurchasePressed);
		}
		
		#endregion Unity Functions
		
		/// <summary>
		/// Must run before ItemDisplay, which reads myItem.
		/// </summary>
		public void SetItemDisplay(StoreItem item)
		{
			myItem = item;
			ItemDisplay();
		}
		/// <summary>
		/// Hides every icon and then shows only the one at coinIconIndex; an index at or past the
		/// array length leaves all icons hidden. The ContextMenu attribute lets it run from the
		/// inspector.
		/// </summary>
		[ContextMenu("Refresh Display")]
		public void ItemDisplay()
		{
			// Reset the coin (turn all off).
			for (int i = 0; i < coinIcons.Length; i++)
			{
				coinIcons[i].gameObject.SetActive(false);
			}
			
			// Then turn on the right one.
			if (myItem.coinIconIndex < coinIcons.Length)
			{
				coinIcons[myItem.coinIconIndex].gameObject.SetActive(true);
			}
			
			// Set the flag.
			if(flagging != null)
			{
				// Maps the flag to the animator parameter: REGULAR is 0, POPULAR 1, BEST_VALUE 2
				// and BONUS_DEAL 3. SALE leaves the parameter at its current value.
				switch(myItem.flagging)
				{
				case StoreFlag.REGULAR:
					flagging.SetInteger("StoreItem", 0);
					break;
				case StoreFlag.BONUS_DEAL:
					flagging.SetInteger("StoreItem", 3);
					break;
				case StoreFlag.BEST_VALUE:
					flagging.SetInteger("StoreItem", 2);
					break;
				case StoreFlag.POPULAR:
					flagging.SetInteger("StoreItem", 1);
					break;
				case StoreFlag.SALE:
					break;
				}
			}
			
			coinAmount.text			= "+ " + Localization.ConvertInt(myItem.coinValue);
			hardCurrencyCost.text	= purchaseService.GetPrice(myItem.skuKey);
		}

		public void SetBooster(TrackedBoosterType boosterType)
		{
			if (boosterItemImages == null)
				return;

			for (int i = 0; i < boosterItemImages.Length; i++)
			{
				boosterItemImages [i].gameObject.SetActive (false);
			}

			// Both MegaSpin types share image 0, and PlusBubbles needs at least five images. Any
			// other type, such as None, leaves every image hidden.
			switch (boosterType)
			{
			case TrackedBoosterType.Pregame_MegaSpin:
				boosterItemImages[0].gameObject.SetActive(true);
				break;
			case TrackedBoosterType.Pregame_PlusBubbles:
				boosterItemImages[4].gameObject.SetActive(true);
				break;
			case TrackedBoosterType.Pregame_SpellCheck:
				boosterItemImages[1].gameObject.SetActive(true);
				break;
			case TrackedBoosterType.Ingame_MegaSpin:
				boosterItemImages[0].gameObject.SetActive(true);
				break;
			case TrackedBoosterType.Ingame_Solve:
				boosterItemImages[3].gameObject.SetActive(true);
				break;
			case TrackedBoosterType.Ingame_Vowel:
				boosterItemImages[2].gameObject.SetActive(true);
				break;
			}
		}

		#region Messages
		
		void OnPurchasePressed()
		{
			// Debounces to one purchase per second: a click at Time.time 10.0 sets nextClick to
			// 11.0, so a click at 10.5 is dropped and one at 11.2 goes through.
			if(PurchasePressed != null && nextClick < Time.time)
			{
				nextClick = Time.time + 1f;
				PurchasePressed(myItem);
			}
		}
		#endregion Messages
	}
}
