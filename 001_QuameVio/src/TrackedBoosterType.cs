// Boosters the player owns and spends, stored in PlayerData.m_trackedBoosterInventory at the index of
// their value: None is slot 0, the seven boosters take slots 1 to 7, and Total (never stored) marks the end.
public enum TrackedBoosterType
{
	None = 0,
	Pregame_MegaSpin = 1,
	Pregame_PlusBubbles = 2,
	Pregame_SpellCheck = 3,
	Ingame_MegaSpin = 4,
	Ingame_Solve = 5,
	Ingame_Vowel = 6,
	Golden_Spins = 7,
	Total = 8
}
