/*
 * An icon database backed by a serialized array of id and sprite pairs. GetIcon does a linear
 * search and returns the sprite of the first entry whose Id matches exactly. It logs an error and
 * returns null when the array is null or empty, when the id is null or empty, or when nothing
 * matches.
 */
using UnityEngine;

public class RewardIdSpriteGetter : ScriptableObjectIconDatabase
{
    [SerializeField]
    private SpriteWithId[] m_spriteWithIds = null;


    #region IIconDatabase implementation

    public override Sprite GetIcon(string iconId)
    {
        if (m_spriteWithIds == null || m_spriteWithIds.Length == 0 || string.IsNullOrEmpty(iconId))
        {
            LogIt.Error(this, "No m_spriteWithIds or iconId was missing.");
            return null;
        }

        for (int i = 0; i < m_spriteWithIds.Length; ++i)
        {
            if (m_spriteWithIds[i].Id == iconId)
            {
                return m_spriteWithIds[i].Sprite;
            }
        }

        LogIt.Error(this, "Could not find iconId " + iconId);
        return null;
    }

    #endregion
}
