/*
 * Accumulates per-level gameplay statistics in static fields that any code can increment during
 * play, then sends them as one analytics event. BeginTracking resets the counters and marks
 * tracking active. FinishTracking clears the flag and posts a levelCompleted event with the
 * values. If the application quits while tracking, the event is sent with an abandon outcome; a
 * scene instance of the component is what receives that quit callback.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.ZallaVan;

public class UserLevelStats : MonoBehaviour
{
	/// <summary>
	/// Set between BeginTracking and FinishTracking, so the quit handler can tell whether a level
	/// is in progress.
	/// </summary>
	private static bool isTracking = false;

	//level and penalties
	public static int currentLevel = 0;
	public static int incorrectLettersPopped = 0;
	public static int vowelsPurchased = 0;
	public static bool vowelPurchased_A = false;
	public static bool vowelPurchased_E = false;
	public static bool vowelPurchased_I = false;
	public static bool vowelPurchased_O = false;
	public static bool vowelPurchased_U = false;
	public static int spinsCharged = 0;
	public static int spinsUsed = 0;
	public static int spinsPurchased = 0;
	public static int secondChancesPurchased = 0;
	/// <summary>
	/// Not reset by BeginTracking, so it carries over between levels and counts consecutive
	/// retries.
	/// </summary>
	public static int retryAmount = 0;

	public static int bubblesRemaining = 0;
	public static int bubblesUsed = 0;
	public static int score = 0;

	//solve score
	public static int correctLettersComplete = 0;
	public static int correctLettersTotal = 0;
	public static int segmentsComplete = 0;
	public static int segmentsTotal = 0;

	/// <summary>
	/// Like the other counters, starts at zero from its initialiser, so a report sent before any
	/// BeginTracking call carries zeros.
	/// </summary>
	public static int plusBubblesPopped = 0;

	//boosters
	public static int boostersUsed = 0;
	//level 1 boosters  	aimLine, verticalStrikeLevel1, beachBallLevel1
	public static int booster_aimLine = 0;
	public static int booster_verticalStrikeLevel1 = 0;
	public static int booster_beachBallLevel1 = 0;
	//level 2 boosters		verticalStrikeLevel2, beachBallLevel2
	public static int booster_verticalStrikeLevel2 = 0;
	public static int booster_beachBallLevel2 = 0;
	//level 3 booster 		tikiBombLevel1, tikiBombLevel2, tikiBombLevel3
	public static int booster_tikiBombLevel1 = 0;
	public static int booster_tikiBombLevel2 = 0;
	public static int booster_tikiBombLevel3 = 0;
	//solve booster 		rainbow
	public static int booster_rainbow = 0;

	public static int prebooster_plusBubbles = 0;
	public static int prebooster_megaSpin = 0;
	public static int prebooster_spellCheck = 0;

	//solve stats
	public static SolveStatus solveStatus = SolveStatus.NOT_ATTEMPTED;
	public static int solveAttempts = 0;
	public static int solveIncorrect = 0;

	private static UserLevelStats instance;

	/// <summary>
	/// Stores the latest instance in a static field; the statistics themselves are static and do
	/// not depend on it.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Resets every per-level field except retryAmount to its starting value, and records the level
	/// number.
	/// </summary>
	public static void BeginTracking(int currentLevelNumber)
	{
		isTracking = true;
		currentLevel = currentLevelNumber;
		incorrectLettersPopped = 0;
		vowelsPurchased = 0;
		vowelPurchased_A = false;
		vowelPurchased_E = false;
		vowelPurchased_I = false;
		vowelPurchased_O = false;
		vowelPurchased_U = false;
		spinsCharged = 0;
		spinsUsed = 0;
		spinsPurchased = 0;
		secondChancesPurchased = 0;

		bubblesRemaining = 0;
		bubblesUsed = 0;
		score = 0;
		correctLettersComplete = 0;
		correctLettersTotal = 0;
		segmentsComplete = 0;
		segmentsTotal = 0;

		boostersUsed = 0;
		booster_aimLine = 0;
		booster_beachBallLevel1 = 0;
		booster_beachBallLevel2 = 0;
		booster_rainbow = 0;
		booster_tikiBombLevel1 = 0;
		booster_tikiBombLevel2 = 0;
		booster_tikiBombLevel3 = 0;
		booster_verticalStrikeLevel1 = 0;
		booster_verticalStrikeLevel2 = 0;

		solveStatus = SolveStatus.NOT_ATTEMPTED;
		solveAttempts = 0;
		solveIncorrect = 0;


		plusBubblesPopped = 0;

		prebooster_plusBubbles = 0;
		prebooster_megaSpin = 0;
		prebooster_spellCheck = 0;
	}

	/// <summary>
	/// Each retry finish adds one before reporting, and a non-retry finish reports zero: retry,
	/// retry, win reports 1, 2, 0.
	/// </summary>
	public static void FinishTracking(LevelOutcome outcome, bool retry = false)
	{
		isTracking = false;
		if(retry)
		{
			retryAmount ++;
		}
		else
		{
			retryAmount = 0;
		}

		// Keys are fixed analytics parameter names. Enums are sent as their names, score goes out
		// as "amount", and the pre-level boosters go out under booster_pre names.
		var levelCompletedData = new Dictionary<string, object>()		
		{{"currentLevelNumber", currentLevel},
			{"incorrectLettersPopped", incorrectLettersPopped},
			{"levelOutcome", outcome.ToString()},
			{"vowelsPurchased", vowelsPurchased},
			{"vowelPurchased_A", vowelPurchased_A},
			{"vowelPurchased_E", vowelPurchased_E},
			{"vowelPurchased_I", vowelPurchased_I},
			{"vowelPurchased_O", vowelPurchased_O},
			{"vowelPurchased_U", vowelPurchased_U},
			{"spinsCharged", spinsCharged},
			{"spinsUsed", spinsUsed},
			{"spinsPurchased", spinsPurchased},
			{"secondChancesPurchased", secondChancesPurchased},
			{"retryLevel", retry},
			{"retryAmount", retryAmount},
			{"bubblesRemaining", bubblesRemaining},
			{"bubblesUsed", bubblesUsed},
			{"amount", score},
			{"correctLettersComplete", correctLettersComplete},
			{"correctLettersTotal", correctLettersTotal},
			{"segmentsComplete", segmentsComplete},
			{"segmentsTotal", segmentsTotal},
			{"boostersUsed", boostersUsed},
			{"booster_aimLine", booster_aimLine},
			{"booster_beachBallLevel1", booster_beachBallLevel1},
			{"booster_beachBallLevel2", booster_beachBallLevel2},
			{"booster_rainbow", booster_rainbow},
			{"booster_tikiBombLevel1", booster_tikiBombLevel1},
			{"booster_tikiBombLevel2", booster_tikiBombLevel2},
			{"booster_tikiBombLevel3", booster_tikiBombLevel3},
			{"booster_verticalStrikeLevel1", booster_verticalStrikeLevel1},
			{"booster_verticalStrikeLevel2", booster_verticalStrikeLevel2},
			{"solveStatus", solveStatus.ToString()},
			{"solveAttempts", solveAttempts},
			{"plusBubblesPopped", plusBubblesPopped},
			{"deviceName", DeltaDNA.ClientInfo.DeviceName},
			{"booster_prePlusBubbles", prebooster_plusBubbles},
			{"booster_preMegaSpin", prebooster_megaSpin},
			{"booster_preSpellCheck", prebooster_spellCheck}
		};
		Sony.Analytics.Custom_Event("levelCompleted", levelCompletedData);
	}

	/// <summary>
	/// Every call counts as a purchase, but only uppercase A, E, I, O or U set a per-vowel flag, so
	/// 'a' or a repeat purchase raises the count without adding a flag.
	/// </summary>
	public static void PurchasedVowel(char letter)
	{
		vowelsPurchased ++;

		switch (letter)
		{
			default:
				break;
			case 'A':
				vowelPurchased_A = true;
				break;
			case 'E':
				vowelPurchased_E = true;
				break;
			case 'I':
				vowelPurchased_I = true;
				break;
			case 'O':
				vowelPurchased_O = true;
				break;
			case 'U':
				vowelPurchased_U = true;
				break;
		}
	}

	/// <summary>
	/// Reports an abandon if the app closes mid-level. retry is false here, so retryAmount drops to
	/// zero.
	/// </summary>
	void OnApplicationQuit ()
	{
		if(isTracking)
		{
			FinishTracking(LevelOutcome.ABANDON);
		}
	}

	/// <summary>
	/// The total rises for any booster type, including types without their own counter, which fall
	/// to the default case.
	/// </summary>
	public static void TrackBoosterUsed(BoosterType type)
	{
		boostersUsed ++;
		switch (type)
		{
			default:
				break;
			case BoosterType.aimLine:
				booster_aimLine++;
				break;
			case BoosterType.beachBallLevel1:
				booster_beachBallLevel1++;
				break;
			case BoosterType.beachBallLevel2:
				booster_beachBallLevel2++;
				break;
			case BoosterType.rainbow:
				booster_rainbow++;
				break;
			case BoosterType.tikiBombLevel1:
				booster_tikiBombLevel1++;
				break;
			case BoosterType.tikiBombLevel2:
				booster_tikiBombLevel2++;
				break;
			case BoosterType.tikiBombLevel3:
				booster_tikiBombLevel3++;
				break;
			case BoosterType.verticalStrikeLevel1:
				booster_verticalStrikeLevel1++;
				break;
			case BoosterType.verticalStrikeLevel2:
				booster_verticalStrikeLevel2++;
				break;
		}
	}

}
