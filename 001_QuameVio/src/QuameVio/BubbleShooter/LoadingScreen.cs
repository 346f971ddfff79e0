/*
 * Loads a scene by name and tracks whether a load is under way. LoadLevel sets isLoading and fires
 * PreLoadLevelEvent before loading, and the sceneLoaded hook clears the flag.
 */
using System;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
	public static class LoadingScreen
	{
		public static event Action PreLoadLevelEvent;

		public static bool isLoading { get; private set; }

		static LoadingScreen()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		public static void LoadLevel(string levelName)
		{
			isLoading = true;
			if (PreLoadLevelEvent != null)
			{
				PreLoadLevelEvent();
			}
			SceneManager.LoadScene(levelName);
		}

		private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			isLoading = false;
		}
	}
}
