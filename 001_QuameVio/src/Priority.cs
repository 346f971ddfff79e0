/// <summary>
/// Download queue priority; a higher value is downloaded first.
/// </summary>
public enum Priority
{
	Low,
	Normal,
	High
}
