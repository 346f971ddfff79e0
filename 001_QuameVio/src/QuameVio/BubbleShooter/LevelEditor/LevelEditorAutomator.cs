/*
 * Finds the scene's LevelEditor on first use of levelEditor and caches it, searching again
 * whenever the cache is null.
 */
using UnityEngine;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class LevelEditorAutomator : FullInspector.BaseBehavior
	{
		LevelEditor m_levelEditor;
		LevelEditor levelEditor
		{
			get
			{
				if (m_levelEditor == null)
				{
					m_levelEditor = FindObjectOfType<LevelEditor>();
				}

				return m_levelEditor;
			}
		}
	}
}
