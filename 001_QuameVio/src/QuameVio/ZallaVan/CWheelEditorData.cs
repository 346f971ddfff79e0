/*
 * Moves a level's clue, answer, super fill and drain rates, and three arrays of wheel segment
 * weights between a LevelData and editor input fields. UpdateUI fills the fields from the data,
 * and Save parses them back into the same LevelData fields. An empty clue or answer is shown as
 * "NOT SET", and Save writes that text back unchanged.
 */
using UnityEngine;

using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class CWheelEditorData : MonoBehaviour
	{
		public InputField[] m_pWheelStart;
		public InputField[] m_pWheelSupers;
		public InputField[] m_pWheelIAP;
		public InputField   m_pClue;
		public InputField   m_pAnswer;
		public InputField   m_pSuperFillRate;
		public InputField   m_pSuperDrainRate;

		/// <summary>
		/// The text is parsed as a decimal and then cast to float. On any exception it logs and
		/// returns 0, so a non-numeric field saves as 0.
		/// </summary>
		float GetValueFromInputField( InputField pIF )
		{
			float ret = 0.0f;
			try
			{
				// Convert.ToDecimal and float.ToString both use the current culture, so the
				// decimal separator follows the machine's settings.
				ret = (float) System.Convert.ToDecimal( pIF.text );
			}
			
			catch ( System.Exception )
			{
				DebugLogger.Log( "Error Convert.ToDecimal" );
			}

			return ret;
		}

		void SetValueToInputField( InputField pIF, float val )
		{
			pIF.text = val.ToString();
		}

		public void UpdateUI( LevelData levelData )
		{
			m_pClue.text = levelData.levelSettings.gameBoard.cluePrompt;
			m_pAnswer.text = levelData.levelSettings.gameBoard.answer;

			// These placeholders are written into the fields themselves, so saving without editing
			// stores "NOT SET" as the clue or answer.
			if( string.IsNullOrEmpty( m_pClue.text ) ) m_pClue.text = "NOT SET";
			if( string.IsNullOrEmpty( m_pAnswer.text ) ) m_pAnswer.text = "NOT SET";
			
			SetValueToInputField( m_pSuperFillRate, levelData.levelSettings.gameBoard.superFillRate );
			SetValueToInputField( m_pSuperDrainRate, levelData.levelSettings.gameBoard.superDrainRate );

			// The loop length comes from the data's weight array, and the same index is used for
			// the field array. Each field array therefore needs at least as many entries as there
			// are weights.
			for( int i=0; i < levelData.levelSettings.wheelSettingsStart.segmentWeights.Length; i++ ) 
			{
				SetValueToInputField( m_pWheelStart[i], levelData.levelSettings.wheelSettingsStart.segmentWeights[i] );
			}

			for( int i=0; i < levelData.levelSettings.wheelSettingsBoosters.segmentWeights.Length; i++ )
			{
				SetValueToInputField( m_pWheelSupers[i], levelData.levelSettings.wheelSettingsBoosters.segmentWeights[i] );
			}

			for( int i=0; i < levelData.levelSettings.wheelSettingsIAP.segmentWeights.Length; i++ )
			{
				SetValueToInputField( m_pWheelIAP[i], levelData.levelSettings.wheelSettingsIAP.segmentWeights[i] );
			}
		}

		public void Save( LevelData pData )
		{
			DebugLogger.Log( this.GetType() + "::Save" );
			pData.levelSettings.gameBoard.cluePrompt = m_pClue.text;
			pData.levelSettings.gameBoard.answer = m_pAnswer.text;

			pData.levelSettings.gameBoard.superFillRate = GetValueFromInputField( m_pSuperFillRate );
			pData.levelSettings.gameBoard.superDrainRate = GetValueFromInputField( m_pSuperDrainRate );

			// Save loops over the field arrays instead, so each weight array must be at least as
			// long as its matching field array.
			for( int i=0; i < m_pWheelStart.Length; i++ )
			{
				float weight = GetValueFromInputField( m_pWheelStart[i] );
				pData.levelSettings.wheelSettingsStart.segmentWeights[i] = weight;
			}

			for( int i=0; i < m_pWheelSupers.Length; i++ )
			{
				float weight = GetValueFromInputField( m_pWheelSupers[i] );
				pData.levelSettings.wheelSettingsBoosters.segmentWeights[i] = weight;
			}

			for( int i=0; i < m_pWheelIAP.Length; i++ )
			{
				float weight = GetValueFromInputField( m_pWheelIAP[i] );
				pData.levelSettings.wheelSettingsIAP.segmentWeights[i] = weight;
			}
		}
	}
}
