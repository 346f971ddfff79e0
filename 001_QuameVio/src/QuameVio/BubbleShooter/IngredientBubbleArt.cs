using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Art of an ingredient bubble: one child object per ingredient, indexed by IngredientType; only
	/// the current ingredient's object is shown.
	/// </summary>
	public class IngredientBubbleArt : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] ingredients = new GameObject[0];

		public void SetIngredient(IngredientType ingredientType)
		{
			int index = (int)ingredientType;
			for (int i = 0; i < ingredients.Length; i++)
			{
				if (ingredients[i] != null)
				{
					ingredients[i].SetActive(i == index);
				}
			}
		}
	}
}
