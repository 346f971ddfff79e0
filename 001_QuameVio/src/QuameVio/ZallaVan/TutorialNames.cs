namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Sent as both name and number in the tutorial analytics event, in the order the tutorials
	/// are met.
	/// </summary>
	public enum TutorialNames
	{
		tapToThrow1,
		matchThreeToPop,
		wallBounce,
		drainSpinMeter,
		swapBubbles,
		buySpin,
		buyVowel,
		fillSpinMeter,
		freeCoins
	}
}
