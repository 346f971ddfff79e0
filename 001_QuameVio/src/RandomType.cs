/// <summary>
/// Group of random bubbles in a level; each group has its own ColorRandomizer.
/// </summary>
public enum RandomType
{
	A,
	B,
	C,
	D,
	E,
	F,
	G,
	H,
	I,
	J,
	K,
	L,
	M,
	N,
	O,
}
