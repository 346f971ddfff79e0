// The Minimap scene's inspector values beyond what the wiring sets: the view model beside the view, the popup service, the star chest, the level nodes, the timer, the lives count and the prize window.
using QuameVio;
using QuameVio.BubbleShooter;
using QuameVio.Minimap;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using PopupService = QuameVio.BubbleShooter.PopupService;

namespace Player
{
	public static class MinimapScene
	{
		// The cruise ship's level nodes, bottom to top; the avatar stands on the node of its level.
		static readonly Vector3[] s_nodes = { new Vector3(-120f, -300f, 0f), new Vector3(110f, -150f, 0f), new Vector3(-100f, 0f, 0f), new Vector3(120f, 150f, 0f), new Vector3(0f, 300f, 0f) };

		public static void Setup(GameObject[] roots)
		{
			GameObject root = roots[1];
			root.AddComponent<Canvas>();
			MinimapView view = root.GetComponent<MinimapView>();
			MinimapViewModel viewModel = root.AddComponent<MinimapViewModel>();
			SceneTable.Set(viewModel, "m_view", view);
			PopupService popupService = new GameObject("PopupService").AddComponent<PopupService>();
			Popups.Configure(popupService);
			SceneTable.Set(viewModel, "m_popupService", popupService);
			// The star chest, as the map's: its stars fly to the meter once shown. The scene's save
			// service comes first, as the chest reads the save when it wakes.
			Child<SaveService>(root.transform, "SaveService");
			SceneTable.Set(viewModel, "m_starChestHudIcon", WorldMapScene.StarChest(root.transform));

			Transform levels = new GameObject("Levels").transform;
			levels.SetParent(root.transform, false);
			Transform[] nodes = new Transform[s_nodes.Length];
			for (int i = 0; i < nodes.Length; i++)
			{
				nodes[i] = new GameObject("Level" + (i + 1)).transform;
				nodes[i].SetParent(levels, false);
				nodes[i].localPosition = s_nodes[i];
			}
			SceneTable.Set(view, "m_levelButtonParents", nodes);
			SceneTable.Set(view, "m_playerAvatarNodePositions", nodes);
			SceneTable.Set(view, "m_playerAvatarLerpFactor", 2f);
			SceneTable.Get<MapLevelButton>(view, "m_levelButtonPrefab").name = "LevelButton";
			SceneTable.Get<PlayerAvatar>(view, "m_playerAvatarPrefab").name = "PlayerAvatar";

			LifeHud lifeHud = SceneTable.Get<LifeHud>(view, "m_lifeHud");
			SceneTable.Set(lifeHud, "lifeCountTextList", new[] { Child<Text>(lifeHud.transform, "LifeCount") });

			Text timer = Child<Text>(root.transform, "TimeRemaining");
			SceneTable.Set(view, "m_timeRemainingTexts", new[] { timer });
			SceneTable.Set(view, "m_timerGradients", new[] { timer.gameObject.AddComponent<GradientColor>() });
			SceneTable.Set(view, "m_timerOutlines", new[] { timer.gameObject.AddComponent<Outline>() });
			SceneTable.Set(view, "m_timerTextTopColor", Color.white);
			SceneTable.Set(view, "m_timerTextBottomColor", Color.white);
			SceneTable.Set(view, "m_timerTextOutColor", Color.black);
			SceneTable.Set(view, "m_timerTextTopAlertColor", Color.red);
			SceneTable.Set(view, "m_timerTextBottomAlertColor", Color.red);
			SceneTable.Set(view, "m_timerTextOutAlertColor", Color.black);

			// The prize window, a root of its own canvas: its toggle button and one text per prize of the roll.
			GameObject prizeWindow = new GameObject("PrizeWindow", typeof(Canvas));
			PrizeWindowView prizeView = prizeWindow.AddComponent<PrizeWindowView>();
			SceneTable.Set(prizeView, "m_viewModel", prizeWindow.AddComponent<PrizeWindowViewModel>());
			SceneTable.Set(prizeView, "m_toggleButton", Child<Button>(prizeWindow.transform, "PrizeButton"));
			SceneTable.Set(view, "m_prizeWindowQuantityTexts", new[] { Child<Text>(prizeWindow.transform, "Prize1"), Child<Text>(prizeWindow.transform, "Prize2") });

			// The cruise's music, from the content server (a minimap level plays on with it).
			SceneTable.Set(Child<QuameVio.Audio.PlayMusicFromCdnOnStart>(root.transform, "Music"), "m_musicFilenameWithExtension", "BackgroundMusic_CruiseShip.mp3");
		}

		static T Child<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}
	}
}
