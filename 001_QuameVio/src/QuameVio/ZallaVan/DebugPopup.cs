/*
 * Declares the inspector-bound controls of a debug popup built on ClosePopup: a public container
 * for buttons, buttons for moving between, resetting and clearing cruise and challenge data, text
 * fields for cruise, challenge, level, loaded CSV, cohort and server details, and a toggle with a
 * text field for the current time. The class holds only these bindings and adds no behaviour of
 * its own.
 */
using UnityEngine.UI;
using QuameVio.ZallaVan;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using Utils;

namespace QuameVio.ZallaVan
{
	public class DebugPopup : ClosePopup
	{
		#region Unity Bindings

		public GameObject buttonsContainer;

		[SerializeField]
		Button nextCruiseButton;

		[SerializeField]
		Button previousCruiseButton;

		[SerializeField]
		Button resetCruiseButton;

		[SerializeField]
		Button resetChallengeDataButton;

		[SerializeField]
		Button resetCruiseDataButton;

		[SerializeField]
		Text criuseText;

		[SerializeField]
		Text m_cruiseDataGroup;

		[SerializeField]
		Text m_challengeDataGroup;

		[SerializeField]
		Text m_levelDataGroup;

		[SerializeField]
		Text loadedCsvText;

		[SerializeField]
		Text m_abCohort1Group;

		[SerializeField]
		Text m_abCohort2Group;

		[SerializeField]
		Text m_serverType;

		[SerializeField]
		Toggle m_localTimeToggle;

		[SerializeField]
		Text m_currentTimeText;

		#endregion Unity Bindings
	}
}
