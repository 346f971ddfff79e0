/*
 * Looks up a sprite by its icon id.
 */
using UnityEngine;

public interface IIconDatabase
{
	Sprite GetIcon(string iconId);
}
