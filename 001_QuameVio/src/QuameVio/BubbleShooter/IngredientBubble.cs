/*
 * A coloured bubble that also carries an ingredient type. The type is shown by an
 * IngredientBubbleArt component on its art and is added to the base key-to-property mapping under
 * the key "ingredientType".
 */
namespace QuameVio.BubbleShooter
{
	using System.Collections.Generic;
	using UnityEngine;


	public class IngredientBubble : ColoredBubble
	{
		#region Attributes

		private IngredientType m_ingredientType;
		public GameObject artPrefab;
		private IngredientBubbleArt art;
		#endregion Attributes

		#region Properties
		public IngredientType ingredientType {
			get { return this.m_ingredientType; }
			set {
				var oldValue = this.m_ingredientType;
				this.m_ingredientType = value;
				// The art is refreshed only when the value changes and art exists; when art is
				// created later, SetArt applies the current value.
				if (oldValue != this.m_ingredientType) {
					if (this.art) {
						this.art.SetIngredient(this.ingredientType);
					}
				}
			}
		}

		public override bool isLayer {
			get { return true; }
		}

		#endregion Properties

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			var dic = base.KeyAndPropertyNameMapping();
			dic.Add("ingredientType", PropertyHelper<IngredientBubble>.GetProperty(x => x.ingredientType).Name);
			return dic;
		}

		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt(artPrefab, artPlacement);
			if (this.bubbleArt != null) {
				// The component is cached so the ingredientType setter can update it later.
				this.art = this.bubbleArt.GetComponent<IngredientBubbleArt>();
				this.art.SetIngredient(this.ingredientType);
			}
		}
	}
}
