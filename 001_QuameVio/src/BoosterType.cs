// Boosters a wheel wedge or the booster store can hand out during a level.
public enum BoosterType
{
	combo,
	aimLine,
	freeVowel,
	freeConsonant,
	plus2,
	plus3,
	plus4,
	plus5,
	plus6,
	plus7,
	plus8,
	plus9,
	plus10,
	beachBallLevel1,
	beachBallLevel2,
	tikiBombLevel1,
	tikiBombLevel2,
	tikiBombLevel3,
	verticalStrikeLevel1,
	verticalStrikeLevel2,
	rainbow
}
