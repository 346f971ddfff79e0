/*
 * One tile of the word board. Setting revealedLetter immediately switches the tile between the
 * revealed colour with its letter visible and the hidden colour with its letter disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class CWordBoardBackground : MonoBehaviour
	{
		public Text      m_Letter = null;
		public Image     m_Image  = null;

		public Color     m_HiddenColor;
		public Color     m_RevealedColor;

		private bool     m_bRevealedLetter = false;

		public bool revealedLetter
		{
			get
			{
				return m_bRevealedLetter;
			}
			set
			{
				m_bRevealedLetter = value;
				// Visuals update inside the setter, so callers never need a separate refresh.
				SetDisplayState();
			}
		}

		void SetDisplayState()
		{
			if( m_bRevealedLetter )
			{
				m_Image.color = m_RevealedColor;
				m_Letter.enabled = true;
			}
			else
			{
				m_Image.color = m_HiddenColor;
				m_Letter.enabled = false;
			}
		}
		void Awake()
		{
			// Awake replaces any inspector references with the first child Text and this object's
			// Image.
			m_Letter = GetComponentInChildren< Text >();
			m_Image  = GetComponent< Image >();
		}
		void Start ()
		{
			// The setter runs in Start, so every tile begins hidden.
			revealedLetter = false;
		}

		// Update is called once per frame
		void Update ()
		{
		
		}
	}
}
