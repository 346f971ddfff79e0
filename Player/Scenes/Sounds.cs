// The game's sounds as the project's audio assets and the AudioManager prefab would hold them: one
// clip a sound, which every field of that name in the scenes and prefabs refers to, and a configuration
// (the defaults: full volume, channel 0) for each sound effect the code plays, the win and prize stings
// marked as stings so that the music ducks while they play.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static class Sounds
	{
		// The sound effects the code plays, by the name of the field that holds each ("pop": the
		// coloured bubbles' pop, Bubbles.cs).
		static readonly string[] s_effects =
		{
			"pop", "popSfx", "bubbleFireSfx", "bounceSfx", "swapSfx", "swooshSfx", "transformSfx", "morphSfx", "sfx", "m_hitSfx",
			"activateSfx", "m_blastSFX", "transitionSFX", "m_cheatActiveClip", "m_popupIntroSfx", "m_meterFillingSFX",
			"wheelTickSfx", "clapSfx", "spinSfx", "prizeStingerSfx", "VannaSpinVo", "VannaFreeSpinVo", "activateSuperSfx",
			"revealSfx", "initialRevealSfx", "goodLetterSfx", "claimSfx", "m_drumRollAudio", "fillSfxShort", "fillSfxMedium",
			"fillSfxLong", "drainSfx", "readySfx", "wheelOfFortuneChant", "welcomeVO", "step1VO", "step2VO", "unlockLevelSfx",
			"winSfx", "loseSfx", "badLetterSfx", "badLetterSfxBuzzer", "clappingSfx",
		};

		// The stings; a placeholder clip lasts as long as its samples, so these have some.
		static readonly string[] s_stings = { "winSfx", "prizeStingerSfx" };
		const int StingSeconds = 2;
		const int Frequency = 44100;

		static readonly Dictionary<string, AudioClip> s_clips = new Dictionary<string, AudioClip>();

		public static AudioClip Clip(string name)
		{
			AudioClip clip;
			if (!s_clips.TryGetValue(name, out clip))
			{
				clip = AudioClip.Create(name, System.Array.IndexOf(s_stings, name) >= 0 ? StingSeconds * Frequency : 0, 1, Frequency, false);
				s_clips[name] = clip;
			}
			return clip;
		}

		public static void Register()
		{
			foreach (string name in s_effects) EngineHost.RegisterAsset(Clip(name));
		}

		// The AudioManager that each scene holds: the first lives on across scenes, later copies
		// destroy themselves.
		public static void AudioManager(GameObject go)
		{
			var configurations = new List<AudioConfigPair>();
			foreach (string name in s_effects)
				configurations.Add(new AudioConfigPair { audioClip = Clip(name), config = new AudioClipConfiguration { isSting = System.Array.IndexOf(s_stings, name) >= 0 } });
			SceneTable.Set(go.GetComponent<global::AudioManager>(), "configurations", configurations);
		}
	}
}
