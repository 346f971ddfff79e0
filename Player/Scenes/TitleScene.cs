// The Title scene's inspector values beyond what the wiring sets.
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class TitleScene
	{
		public static void Setup(GameObject[] roots)
		{
			TitleScreenInitializer initializer = null;
			foreach (GameObject root in roots)
				if (initializer == null) initializer = root.GetComponent<TitleScreenInitializer>();
			TitleScreen title = SceneTable.Get<TitleScreen>(initializer, "titleScreen");

			// The labels: "play" and "not now" on the little play button (TitlePlayButtonABTest's
			// pair), one on the big play button and one on the Facebook button.
			Button little = SceneTable.Get<Button>(title, "littlePlayButton");
			Label(SceneTable.Get<Text>(title, "m_playButton").gameObject, little.transform, "TitleScreen - Play Button");
			Label(SceneTable.Get<Text>(title, "m_notNowButton").gameObject, little.transform, "TitleScreen - Not Now Button");
			Label(new GameObject("label"), SceneTable.Get<Button>(title, "bigPlayButton").transform, "TitleScreen - Play Button");
			Label(new GameObject("label"), SceneTable.Get<Button>(title, "facebookButton").transform, "TitleScreen - Facebook Button");
			// The big play button is for a logged-in player; UpdateText shows it then.
			SceneTable.Get<Button>(title, "bigPlayButton").gameObject.SetActive(false);
			SceneTable.Get<Text>(title, "m_debugButtonText").transform.SetParent(SceneTable.Get<Button>(title, "debugButton").transform, false);

			// The scene's popup service: its popup list and dim popup (Player/Scenes/Popups.cs).
			Popups.Configure(SceneTable.Get<PopupService>(initializer, "popupService"));

			// The start fetches the level files past the built-in ones first.
			new GameObject("PullLevelDataFirst", typeof(PullLevelDataFirst));
		}

		static void Label(GameObject go, Transform parent, string id)
		{
			go.transform.SetParent(parent, false);
			if (go.GetComponent<Text>() == null) go.AddComponent<Text>();
			SceneTable.Set(go.AddComponent<UITextLocalizer>(), "m_id", id);
		}
	}
}
