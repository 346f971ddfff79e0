namespace QuameVio.ZallaVan
{
	// Where a wheel spin came from, as reported to analytics. NONE reports nothing.
	public enum SpinType
	{
		NONE,
		INTRO,
		EARNED,
		PURCHASED,
		MAP,
		MAP_PAID
	}
}
