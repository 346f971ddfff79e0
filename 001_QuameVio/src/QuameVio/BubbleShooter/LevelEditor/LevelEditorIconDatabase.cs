/*
 * Maps icon keys to sprites for level editor tools and keeps a separate default sprite; a plain
 * component exposes a serialized key for objects that need an icon.
 */
using UnityEngine;
using QuameVio.BubbleShooter.LevelEditor;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class LevelEditorIconDatabase : FullInspector.BaseScriptableObject
	{
		[SerializeField] Sprite m_defaultIcon;
		[SerializeField] Dictionary<string, Sprite> m_icons;

		/// <summary>
		/// Returns null for a null or empty key and for an unknown key; the default icon is never
		/// substituted here.
		/// </summary>
		public Sprite GetIcon(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			if (m_icons.ContainsKey(key))
			{
				return m_icons[key];
			}
			else
			{
				return null;
			}
		}

		public Sprite GetDefaultIcon()
		{
			return m_defaultIcon;
		}
	}

	public class NeedLevelEditorIcon : MonoBehaviour, INeedLevelEditorIcon
	{
		[SerializeField] protected string m_iconKey;

		public string iconKey
		{
			get
			{
				return m_iconKey;
			}
		}
	}
}
