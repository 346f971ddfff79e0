namespace QuameVio.ZallaVan
{
	// Tutorial anchor a speech-bubble arrow is parented to; top is the fallback.
	public enum Anchor
	{
		top,
		bottom,
		left,
		right,
		center
	}
}
