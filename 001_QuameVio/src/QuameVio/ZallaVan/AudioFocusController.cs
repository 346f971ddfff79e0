/*
 * Mutes both sound effects and music when the application loses focus, and restores them from the
 * saved toggles when focus returns. One persistent instance is created automatically when the game
 * loads and survives scene changes. ForceOnApplicationFocus lets other code run the same logic
 * without a real focus change.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class AudioFocusController : MonoBehaviour
	{
		private static AudioFocusController m_instance = null;
		public static AudioFocusController Instance
		{
			get
			{
				return m_instance;
			}
		}

		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			GameObject go = new GameObject("AudioFocusController");
			m_instance = go.AddComponent<AudioFocusController>();

			GameObject.DontDestroyOnLoad(go);
		}

		public void ForceOnApplicationFocus(bool value)
		{
			DoOnApplicationFocus(value);
		}

		private void OnApplicationFocus(bool focused)
		{
			DoOnApplicationFocus(focused);
		}

		private void DoOnApplicationFocus(bool focused)
		{
			if (focused)
			{
				// Stored toggles default to 1 and are passed straight in as volumes, so a saved 0
				// keeps that channel silent after focus returns.
				int bgm = PlayerPrefs.GetInt("bgmToggle", 1);
				int sfx = PlayerPrefs.GetInt("sfxToggle", 1);

				AudioManager.instance.SetSoundEffectsVolume(sfx);
				AudioManager.instance.SetBackgroundMusicVolume(bgm);
			}
			else
			{
				AudioManager.instance.SetSoundEffectsVolume(0);
				AudioManager.instance.SetBackgroundMusicVolume(0);
			}
		}
	}
}
