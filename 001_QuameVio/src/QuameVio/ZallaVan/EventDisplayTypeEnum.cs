namespace QuameVio.ZallaVan
{
	// What an entry of the map's event tab shows.
	public enum EventDisplayTypeEnum
	{
		Empty,
		ComingSoon,
		CruiseShip,
		UnlimitedHearts
	}
}
