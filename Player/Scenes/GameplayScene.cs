// The Gameplay scene's inspector values beyond what the wiring sets: the main camera the shooter aims
// through, the game prefab's shooter and HUD (Bubbles.cs), the level manager's level database, the
// tutorial lists and the popup services' configs. The level played is the one GameInitializer reads
// from the level configuration (BaseGameInitializer.levelIndexKey), level 1 when none was set.
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;

namespace Player
{
	public static class GameplayScene
	{
		public static void Setup(GameObject[] roots)
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0f, 0f, -10f);
			camera.GetComponent<Camera>().orthographicSize = Bubbles.CameraSize;

			GameInitializer initializer = roots[1].GetComponent<GameInitializer>();
			LevelManager levelManager = SceneTable.Get<LevelManager>(initializer, "levelManager");
			levelManager.localLevelDatabase = LocalLevelDatabase.instance;
			SceneTable.Set(initializer, "treasureItemDatabase", Resources.Load<TreasureHuntItemDatabase>("TreasureHuntItemDatabase"));

			Tutorial tutorial = SceneTable.Get<Tutorial>(initializer, "tutorial");
			SceneTable.Set(tutorial, "tutorialList", new LevelTutorialPair[0]);
			SceneTable.Set(tutorial, "tutorialListA", new LevelTutorialPair[0]);

			RegularGame game = SceneTable.Get<RegularGame>(initializer, "gamePrefab");
			SceneTable.Set(game, "bubbleShooterPrefab", Bubbles.Load("ZallaVanBubbleShooter").GetComponent<ZallaVanBubbleShooter>());
			SceneTable.Set(game, "hudPrefab", Bubbles.Load("GameplayHud").GetComponent<ZallaVanGameplayHud>());

			Popups.Configure(roots);
		}
	}
}
