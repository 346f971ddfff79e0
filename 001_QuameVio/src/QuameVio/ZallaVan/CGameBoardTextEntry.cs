/*
 * Previews an answer and a clue on a word board from editor input fields. Awake uses the linked
 * board or makes one from the prefab, and collects its letter tiles. Each answer edit hides every
 * tile, splits the text into words and writes them into consecutive tiles. Tokens of the form
 * "x:N" move the write position. Clue edits copy the text straight into the clue label.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class CGameBoardTextEntry : MonoBehaviour
	{
		public GameObject m_LetterPrefab = null;

		public List<GameObject> m_LetterInst = null;

		public CWordBoardBackground[] m_BoardBG = null;
		public GameObject m_WordBoardPrefab = null;
		public GameObject m_WordBoard       = null;

		public string []m_Words = null;

		public Text clueTextArea;

		void Awake()
		{
			if( m_WordBoard == null )
			{
				if( m_WordBoardPrefab == null )
				{
					DebugLogger.LogError( "Word Board Needs to be linked in INSPECTOR!" );
				}
				else
				{
					m_WordBoard = GameObject.Instantiate( m_WordBoardPrefab ) as GameObject;
				}
			}

			// Tiles are stored in child order, and that order defines the write positions used by
			// SetWord.
			m_BoardBG = m_WordBoard.GetComponentsInChildren< CWordBoardBackground >();
		}

		void Start()
		{
			m_LetterInst = new List< GameObject >();
		}

		// Update is called once per frame
		void Update ()
		{
		
		}

		void HideAllLetters()
		{
			for( int i=0; i < m_BoardBG.Length; i++ )
			{
				m_BoardBG[i].revealedLetter = false;
			}
		}

		// Set the word starting at x, wrapping around the board
		int SetWord( int x, string word )
		{
			// If x is past the last tile, nothing is written but x+1 is still returned.
			if( m_BoardBG.Length > x )
			{
				for( int i=0; i < word.Length; i++ )
				{
					CWordBoardBackground pBG = m_BoardBG[x];

					pBG.m_Letter.text = word[i].ToString();
					pBG.revealedLetter = true;

					x++;
					// The modulo wraps writing back to tile 0, so a long word continues at the
					// start of the board.
					x %= m_BoardBG.Length;
				}
			}

			// The extra +1 leaves one hidden tile between words. For example, with 10 tiles
			// SetWord(8, "CAT") writes tiles 8, 9 and 0 and returns 2.
			return x+1;
		}

		// Editing Answer
		public void AnswerEditComplete( InputField inputField )
		{
			string txt = inputField.text;

			// Editing and finishing an edit both rebuild the whole board from the full text.
			UpdateGameBoard( txt );
		}

		public void AnswerEdit(InputField inputField)
		{
			string txt = inputField.text;

			UpdateGameBoard( txt );
		}

		private void UpdateGameBoard( string txt )
		{
			// Hiding everything first clears letters from words that were removed or moved.
			HideAllLetters();
			// Splitting on spaces with empty entries removed means repeated spaces don't create
			// extra gaps.
			m_Words = txt.Split( new char[]{ ' ' }, System.StringSplitOptions.RemoveEmptyEntries );
			int cur = 0;
			for( int i=0; i < m_Words.Length; i++ )
			{
				// A token that contains "x:" is always parsed from index 2. For example, "x:5
				// HELLO" writes HELLO starting at tile 5.
				if( m_Words[i].Contains( "x:" ) && m_Words[i].Length > 2 )
				{
					try
					{
						cur = System.Convert.ToInt32( m_Words[i].Substring( 2 ) );
					}
					catch( System.Exception e )
					{
						// If the number can't be parsed, the error is logged and the write
						// position keeps its previous value.
						DebugLogger.Log( "Format Error :" + e.ToString() );
					}
				}
				else
				{
					cur = SetWord( cur, m_Words[i] );
				}
			}
		}

		public void ClueEdit( InputField inputField )
		{
			if( clueTextArea != null )
			{
				clueTextArea.text = inputField.text;
			}
		}

		public void ClueEditComplete( InputField inputField )
		{
			if( clueTextArea != null )
			{
				clueTextArea.text = inputField.text;
			}
		}
	}
}
