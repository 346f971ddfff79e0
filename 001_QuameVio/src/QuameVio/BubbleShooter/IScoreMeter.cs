namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The HUD's score bar: fillAmount is the score's share of the top star score, starNFill the
	/// share at which star N is earned.
	/// </summary>
	public interface IScoreMeter
	{
		float star1Fill { get; set; }
		float star2Fill { get; set; }
		float star3Fill { get; set; }
		float fillAmount { get; set; }
	}
}
