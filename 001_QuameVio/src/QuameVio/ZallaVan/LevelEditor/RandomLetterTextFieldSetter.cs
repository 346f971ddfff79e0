using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan.LevelEditor
{
    /// <summary>
    /// Binds six input fields to the six letter slots of one random-letter set in the level editor.
    /// </summary>
    public class RandomLetterTextFieldSetter : MonoBehaviour
    {
		/// <summary>
		/// The level editor.
		/// </summary>
		[SerializeField]
		private ZallaVanLevelEditor m_levelEditor = null;

		/// <summary>
		/// The index we are changing.
		/// </summary>
		[SerializeField]
		private int m_randomLetterIndex = 0;

		/// <summary>
		/// The letter field1.
		/// </summary>
		[SerializeField]
		private InputField m_letterField1 = null;

		/// <summary>
		/// The letter field2.
		/// </summary>
		[SerializeField]
		private InputField m_letterField2 = null;

		/// <summary>
		/// The letter field3.
		/// </summary>
		[SerializeField]
		private InputField m_letterField3 = null;

		/// <summary>
		/// The letter field4.
		/// </summary>
		[SerializeField]
		private InputField m_letterField4 = null;

		/// <summary>
		/// The letter field5.
		/// </summary>
		[SerializeField]
		private InputField m_letterField5 = null;

		/// <summary>
		/// The letter field6.
		/// </summary>
		[SerializeField]
		private InputField m_letterField6 = null;


		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			// Listeners are added before the fields are filled, so filling them calls
			// SetRandomLetterStringValue again with the values just read.
			m_letterField1.onValueChanged.AddListener( LetterField1ValueChange );
			m_letterField2.onValueChanged.AddListener( LetterField2ValueChange );
			m_letterField3.onValueChanged.AddListener( LetterField3ValueChange );
			m_letterField4.onValueChanged.AddListener( LetterField4ValueChange );
			m_letterField5.onValueChanged.AddListener( LetterField5ValueChange );
			m_letterField6.onValueChanged.AddListener( LetterField6ValueChange );

			UpdatetextFields ();
		}

		/// <summary>
		/// Field n shows slot n-1 of set m_randomLetterIndex. Call this again after the editor data
		/// changes from somewhere else.
		/// </summary>
		public void UpdatetextFields()
		{
			m_letterField1.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,0);
			m_letterField2.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,1);
			m_letterField3.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,2);
			m_letterField4.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,3);
			m_letterField5.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,4);
			m_letterField6.text = m_levelEditor.GetRandomLetterStringValue(m_randomLetterIndex,5);
		}
		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{

		}

		/// <summary>
		/// Raises the destroy event.
		/// 
		/// Remove the listeners to prevent memory leak and null reference
		/// </summary>
		private void OnDestroy()
		{
			m_letterField1.onValueChanged.RemoveListener( LetterField1ValueChange );
			m_letterField2.onValueChanged.RemoveListener( LetterField2ValueChange );
			m_letterField3.onValueChanged.RemoveListener( LetterField3ValueChange );
			m_letterField4.onValueChanged.RemoveListener( LetterField4ValueChange );
			m_letterField5.onValueChanged.RemoveListener( LetterField5ValueChange );
			m_letterField6.onValueChanged.RemoveListener( LetterField6ValueChange );
		}

		/// <summary>
		/// Letters the field1 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField1ValueChange( string value )
		{
			// Each handler writes its own slot, from 0 to 5. Rejected input is only logged, and
			// the field keeps the text that was typed.
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,0,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}

		/// <summary>
		/// Letters the field2 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField2ValueChange( string value )
		{
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,1,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}

		/// <summary>
		/// Letters the field3 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField3ValueChange( string value )
		{
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,2,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}

		/// <summary>
		/// Letters the field4 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField4ValueChange( string value )
		{
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,3,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}

		/// <summary>
		/// Letters the field5 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField5ValueChange( string value )
		{
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,4,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}

		/// <summary>
		/// Letters the field6 value change.
		/// </summary>
		/// <param name="value">Value.</param>
		private void LetterField6ValueChange( string value )
		{
			bool valueSet = m_levelEditor.SetRandomLetterStringValue(m_randomLetterIndex,5,value);
			if( !valueSet )
			{
				LogIt.Error( this, "Invalid input for letter field." );
			}
		}
	}
}
