namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The ingredient an IngredientBubble shows. Its values come from level data and the inspector
	/// and index the art in IngredientBubbleArt.
	/// </summary>
	public enum IngredientType
	{
	}
}
