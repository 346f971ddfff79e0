/*
 * An editor button that steps through the GameMode values on each click, wrapping after the last
 * one. The setter raises GameModeChangedEvent and relabels the button only when the mode actually
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuameVio.ZallaVan.LevelEditor
{
	public class GameModeButton : MonoBehaviour
	{
		//=====================================================================
		// Public Events
		//=====================================================================
		public event System.Action< GameMode > GameModeChangedEvent = null;

		//=====================================================================
		// Public Variables
		//=====================================================================
		private GameMode m_gameMode;
		public GameMode gameMode
		{
			get
			{
				return m_gameMode;
			}
			set
			{
				GameMode oldGameMode = m_gameMode;
				m_gameMode = value;

				// Assigning the current value does nothing, so listeners never see duplicate
				// notifications.
				if( oldGameMode != m_gameMode )
				{
					if( GameModeChangedEvent != null ) 	GameModeChangedEvent(m_gameMode);
				
					gameModeName.text = m_gameMode.ToString().ToUpper();	
				}
			}
		}
		//=====================================================================
		// Methods
		//=====================================================================

		public Button                       button;
		public Text                         gameModeName;

		void Start ()
		{
			// The setter hasn't run for the initial value, so Start writes the first label itself.
			gameModeName.text = m_gameMode.ToString().ToUpper();	
		}

		void OnEnable()
		{
			// The click listener is added on enable and removed on disable, so a re-enabled button
			// isn't registered twice.
			button.onClick.AddListener(OnClick);
		}

		void OnDisable()
		{
			// This check skips removal when the Button has already been destroyed.
			if( button )
			{
				button.onClick.RemoveListener(OnClick);
			}
		}

		void OnClick()
		{			
			List<string> enumList = new List<string>( System.Enum.GetNames( typeof( GameMode ) ) );
			int maxCount = enumList.Count;
				
			// The current mode is found by name. A value that isn't a named member gives -1, so
			// the next click selects index 0.
			int curActiveIndex = enumList.IndexOf( gameMode.ToString() );
			// The index is cast back to GameMode, which expects members numbered 0 to n-1 in
			// declaration order. With three modes, index 2 wraps to 0.
			gameMode = (GameMode)( ( curActiveIndex + 1 ) % maxCount );	
		}

		private int activeIndex = 0;	
	}
}
