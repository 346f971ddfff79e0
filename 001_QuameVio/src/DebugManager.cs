/*
 * Creates a persistent object at startup that reads debug keys each frame. Releasing Z without
 * Ctrl sets the player's life to the HEART_LIMIT constant. Releasing X without Ctrl asks for
 * enough coins to bring the count to int.MaxValue. The save service is cached in Awake and fetched
 * again after every level load.
 */
using QuameVio.ZallaVan;
using UnityEngine;

public class DebugManager : MonoBehaviour
{
	private SaveService _saveService;

	private static DebugManager instance = null;

	[RuntimeInitializeOnLoadMethod]
	private static void CreateInstance()
	{
		//Create Game Object with Debug Manager in the scene.
		GameObject gameObject = new GameObject("DebugManager");
		instance = gameObject.AddComponent<DebugManager>();

		DontDestroyOnLoad(gameObject);
	}

	private void Awake()
	{
		_saveService = SaveService.instance;
	}

	private void Update()
	{
		//Restore full lives
		if (!InputHelper.Ctrl && Input.GetKeyUp (KeyCode.Z))
		{
			_saveService.playerData.life = GameConstants.ints ["HEART_LIMIT"];
		}

		//Add coins
		if (!InputHelper.Ctrl && Input.GetKeyUp (KeyCode.X))
		{
			// The amount is int.MaxValue minus the current coins, so with 100 coins it passes
			// int.MaxValue - 100.
			_saveService.playerData.PurchaseCoins(int.MaxValue - _saveService.playerData.GetCoins(),"Debug / Cheat",CoinEffector.OTHER);
		}
	}


	private void OnLevelWasLoaded(int level)
	{
		_saveService = SaveService.instance;
	}
}
