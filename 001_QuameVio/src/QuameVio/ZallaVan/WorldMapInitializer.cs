/*
 * Sets up the world map scene in Awake: the map is initialized with the save, social and popup
 * services first, then the controller receives those services, a new gifting service, the purchase
 * service, the heart timer and the initialized map.
 */
using DG.Tweening;
using QuameVio.Minimap;
using QuameVio.Lannodex;
using QuameVio.Utilites;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class WorldMapInitializer : MonoBehaviour
	{


		[SerializeField] private WorldMap2 worldmap;
		[SerializeField]
		private MapController mapController;
		[SerializeField]
		private BubbleShooter.PopupService popupService;
		[SerializeField]
		private SaveService saveService;
		[SerializeField]
		private MBZallaVanSocialService socialService;
		[SerializeField]
		private ZALLAVANPurchaseService purchaseService;
		[SerializeField]
		private HeartReplenishTimer heartReplenishTimer;

		protected virtual void Awake ()
		{
			worldmap.Init(saveService, socialService, popupService);
			mapController.Init(popupService, saveService, socialService, new SonyGiftingService(), purchaseService, heartReplenishTimer, worldmap);
		}
	}
}
