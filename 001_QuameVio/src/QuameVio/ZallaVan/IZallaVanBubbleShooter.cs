/*
 * Only declares members. Each implementer supplies the shared objects as read-only properties and
 * keeps the flags callers set, such as isIntroSpinDone. It also raises the events as the sequence
 * methods run.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{
	// The word-puzzle side of a shooter (segmented, scrolling and bonus mode): the puzzle board, the
	// wheel and boosters, and the letter, solve and guess sequences the game and HUD drive.
	public interface IZallaVanBubbleShooter
	{
		QuameVio.BubbleShooter.BubbleShooter bubbleShooter { get; }
		BoosterManager boosterManager { get; }
		WordBoard wordBoard { get; }
		WheelRandomizer wheelRandomizer { get; }
		FakeBubbleLauncherFTUE fakeLauncherPrefab { get; }
		/// <summary>
		/// Unlike fakeLauncherPrefab, this one is settable, so callers can store the launcher they
		/// create here.
		/// </summary>
		FakeBubbleLauncherFTUE launcherFake { get; set; }

		bool isIntroSpinDone { get; set; }
		bool ShowGoalPopup { get; set; }
		bool SuperFillEffectActive { get; set; }
		bool isClearForWheel { get; }
		bool isDoingNextSegmentSequence { get; }
		int goodLettersRemaining { get; }
		int lettersToGuess { get; set; }
		List<char> lettersPurchased { get; }

		event Action SegmentLoadedEvent;
		event Action<int> ComboChangeEvent;
		event Action<char> LetterRevealEvent;
		event Action<char> LetterGuessedEvent;
		event Action<bool> SolveThePuzzleCompleteEvent;
		event Action SolveThePuzzleStartOutroEvent;
		event Action<LetterType, int> StartGuessALetterEvent;
		event Action ActivateIntroBoosterEvent;

		bool IsSegmentClear();
		int GenerateSuperWheelTargetWedge();
		int GenerateIapWheelTargetWedge();
		void SetBoosterActivating(bool isOn);
		void ReplaceWrongBubbles(float delay);
		void RevealLetter(char letter, bool guessALetter = false);
		void PurchaseLetter(char letter);
		void SolveThePuzzle(SolveThePuzzleKeyboard keyboard, bool hideClose = false);
		/// <summary>
		/// Takes the same letter type and count that StartGuessALetterEvent carries.
		/// </summary>
		void SignalStartGuessALetter(LetterType letterType, int letterCount);
		void StartGuessALetter(GuessALetterKeyboard keyboard, LetterType letterType);
	}
}
