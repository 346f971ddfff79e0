/*
 * Two letter kinds, used by the guess-a-letter event and sequence.
 */
namespace QuameVio.ZallaVan
{
	public enum LetterType
	{
		Vowel,
		Consonant
	}
}
