/*
 * Builds mapLevelButtons from every BaseMapLevelButton beneath this object, inactive ones
 * included, keyed by level index. A second button with an index already taken is logged and left
 * out, so it is neither initialised nor bound. Init unbinds and clears first, so calling it again
 * does not subscribe the handler twice. m_boundButtons records which buttons carry the handler, so
 * Unbind, which OnDestroy also calls, removes it from exactly those buttons.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	// A world map made of the level buttons placed under it. Init gathers them by level index and
	// binds their clicks to OnMapLevelButtonClicked; OnDestroy unbinds them.
	public abstract class BaseWorldMap : MonoBehaviour
	{
		[SerializeField]
		protected WorldLoader m_worldLoaderRef;

		protected Dictionary<int, IMapLevelButton> mapLevelButtons = new Dictionary<int, IMapLevelButton>();

		private readonly List<BaseMapLevelButton> m_boundButtons = new List<BaseMapLevelButton>();

		protected virtual void Init()
		{
			Unbind();
			mapLevelButtons.Clear();
			foreach (BaseMapLevelButton button in GetComponentsInChildren<BaseMapLevelButton>(true))
			{
				if (mapLevelButtons.ContainsKey(button.levelIndex))
				{
					LogIt.Error(this, "Two map level buttons for level index " + button.levelIndex);
					continue;
				}
				button.Init();
				mapLevelButtons.Add(button.levelIndex, button);
			}
			Bind();
		}

		protected virtual void Bind()
		{
			foreach (IMapLevelButton mapLevelButton in mapLevelButtons.Values)
			{
				BaseMapLevelButton button = mapLevelButton as BaseMapLevelButton;
				// Only BaseMapLevelButton entries can be bound; any other IMapLevelButton a
				// subclass puts in mapLevelButtons is skipped.
				if (button != null && !m_boundButtons.Contains(button))
				{
					button.ClickEvent += OnMapLevelButtonClicked;
					m_boundButtons.Add(button);
				}
			}
		}

		protected virtual void Unbind()
		{
			foreach (BaseMapLevelButton button in m_boundButtons)
			{
				// Unity's null check also skips buttons that were destroyed before this map.
				if (button != null)
				{
					button.ClickEvent -= OnMapLevelButtonClicked;
				}
			}
			m_boundButtons.Clear();
		}

		protected virtual void OnDestroy()
		{
			Unbind();
		}

		protected abstract void OnMapLevelButtonClicked(IMapLevelButton button);
	}
}
