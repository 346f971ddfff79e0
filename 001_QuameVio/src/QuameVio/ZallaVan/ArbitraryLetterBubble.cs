/*
 * A LetterBubble subtype that adds no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class ArbitraryLetterBubble : LetterBubble
	{
	}
}
