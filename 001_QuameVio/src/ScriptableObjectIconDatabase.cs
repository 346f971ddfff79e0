/*
 * Asset base whose subclasses look up a sprite for each icon ID.
 */
using UnityEngine;

public abstract class ScriptableObjectIconDatabase : ScriptableObject, IIconDatabase
{
    public abstract Sprite GetIcon(string iconId);
}
