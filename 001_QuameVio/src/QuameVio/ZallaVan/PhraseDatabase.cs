/*
 * ScriptableObject asset holding phrase sets, each grouped under a distinct-letter count.
 * GetPhrase returns a random phrase from the first set whose count matches, or null if no set
 * matches. SetNames fills the hidden name field of every set and of every phrase.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class PhraseDatabase : ScriptableObject
	{
		public PhraseDatabase ( ) { }
		[SerializeField] private PhraseSet[] m_phraseSets = new PhraseSet[1];
		public PhraseSet[] PhraseSets { get { return m_phraseSets; } }
		public PhraseItem GetPhrase(int distinctLetters)
		{
			for (int i=0; i < m_phraseSets.Length; i++)
			{
				if (m_phraseSets[i].distinctLetterCount == distinctLetters)
				{
					return m_phraseSets[i].phrases[Random.Range(0, m_phraseSets[i].phrases.Length)];
				}
			}
			return null;
		}
		public void SetNames()
		{
			for (int i = 0; i < m_phraseSets.Length; i++)
			{
				m_phraseSets[i].SetupName();
			}
		}
	}

	[System.Serializable]
	public class PhraseItem
	{
		[HideInInspector]
		public string name;
		public string prompt;
		public string answer;
		public void SetupName()
		{
			name = answer;
		}	
	}

	[System.Serializable]
	public class PhraseSet
	{
		[HideInInspector]
		public string name;
		public PhraseItem[] phrases;
		public int distinctLetterCount = 5;
		public void SetupName()
		{
			// With the default count of 5, the set is named "5 Distinct Letters", and each phrase
			// is named after its answer.
			name = distinctLetterCount.ToString() + " Distinct Letters";
			for (int i=0; i < phrases.Length; i++) 
			{
				phrases[i].SetupName();
			}
		}
	}
}
