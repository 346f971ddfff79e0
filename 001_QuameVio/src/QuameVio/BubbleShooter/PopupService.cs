/*
 * A scene-level front end to one PopupManager that is shared and persistent across scenes. It
 * builds a key-to-config table and instantiates popup prefabs from Resources. It keeps static
 * key-to-popup and popup-to-key tables and places the popups under attachPoint. As the manager's
 * events pass through, it switches a shared dim popup on or off and re-raises the events. Before a
 * level loads, it moves every popup under the manager's persistent object, turns them off, and
 * destroys those marked destroyOnHide.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
	public class PopupService : MonoBehaviour
	{
		/// <summary>
		/// Refers to the most recently awakened service.
		/// </summary>
		public static PopupService instance;

		public Transform attachPoint;

		/// <summary>
		/// Static and created by the first service to wake, on an object kept across scene loads.
		/// Its stack, like the static popup tables, outlives any one service.
		/// </summary>
		protected static PopupManager s_popupManager;
		
		[SerializeField]
		private GameObject dimPopupPrefab;
		
		[SerializeField]
		private List<PopupConfig> popupConfigList;
		private Dictionary<string, PopupConfig> m_popupConfigTable;
		/// <summary>
		/// Built lazily, once, from the serialized list. Entries with empty keys are skipped, and a
		/// duplicate key throws from Dictionary.Add.
		/// </summary>
		private Dictionary<string, PopupConfig> popupConfigTable
		{
			get
			{
				if(m_popupConfigTable == null)
				{
					m_popupConfigTable = new Dictionary<string, PopupConfig>();
					foreach(PopupConfig config in popupConfigList)
					{
						if(!String.IsNullOrEmpty(config.key))
						{
							m_popupConfigTable.Add(config.key, config);
						}
					}
				}
				return m_popupConfigTable;
			}
		}

		/// <summary>
		/// Static, so popups created in one scene are found again by the next scene's service after
		/// OnPreLevelLoad has kept them alive under the manager.
		/// </summary>
		protected static Dictionary<string, IPopup> s_keyPopupTable;
		private Dictionary<string, IPopup> keyPopupTable
		{
			get
			{
				if(s_keyPopupTable == null)
				{
					s_keyPopupTable = new Dictionary<string, IPopup>();
				}
				return s_keyPopupTable;
			}
		}

		protected static Dictionary<IPopup, string> s_popupKeyTable;
		private Dictionary<IPopup, string> popupKeyTable
		{
			get
			{
				if(s_popupKeyTable == null)
				{
					s_popupKeyTable = new Dictionary<IPopup, string>();
				}
				return s_popupKeyTable;
			}
		}

		public event Action<IPopup> PopupIntroEndEvent;
		public event Action<IPopup> PopupOutroEndEvent;
		public event Action<IPopup> PopupIntroStartEvent;
		public event Action<IPopup> PopupOutroStartEvent;

		protected static IPopup s_dimPopup;

		public IPopup activePopup
		{
			get { return s_popupManager.activePopup; }
		}
		
		public bool isTransitioningIn
		{
			get { return s_popupManager.isTransitioningIn; }
		}
		
		public bool isTransitioningOut
		{
			get { return s_popupManager.isTransitioningOut; }
		}
		
		public bool isTransitioning
		{
			get { return s_popupManager.isTransitioning; }
		}

		/// <summary>
		/// CachePopups creates only missing popups. AttachPopupsToAttachPoint then moves every
		/// popup, including those kept from the previous scene, under this scene's attachPoint.
		/// </summary>
		private void Awake()
		{
			if(s_popupManager == null)
			{
				InitPopupManager();
			}
			instance = this;
			
			CachePopups();
			AttachPopupsToAttachPoint();
			Bind();
		}

		private void InitPopupManager()
		{
			GameObject popupManagerGO = new GameObject("PopupContainer");
			s_popupManager = popupManagerGO.AddComponent<PopupManager>();
			DontDestroyOnLoad(popupManagerGO);
			instance = this;
		}

		private void OnDestroy()
		{
			Unbind();
		} 

		protected virtual void OnPreLevelLoad()
		{
			s_popupManager.Reset();
			if(s_dimPopup != null)
			{
				(s_dimPopup as MonoBehaviour).transform.SetParent(s_popupManager.gameObject.transform);

				s_dimPopup.isOn = false;
			}
			
			List<string> popupKeysToDestroy = new List<string>(); 
			foreach(KeyValuePair<string, IPopup> kvp in keyPopupTable)
			{
				string key = kvp.Key;
				IPopup popup = kvp.Value;

				// Every popup in the static table needs its key in this service's config list;
				// otherwise the lookup throws.
				PopupConfig config = popupConfigTable[key];
				if(config.destroyOnHide)
				{
					popupKeysToDestroy.Add(key);
				}

				(popup as MonoBehaviour).transform.SetParent(s_popupManager.gameObject.transform);

				popup.isOn = false;
			}

			// Destroyed after the loop, because removing entries while enumerating the dictionary
			// would throw.
			foreach(string key in popupKeysToDestroy)
			{
				DestroyPopup(key);
			}
		}

		private void Bind()
		{
			s_popupManager.PopupIntroStartEvent += OnPopupIntroStarted;
			s_popupManager.PopupIntroEndEvent += OnPopupIntroEnded;
			s_popupManager.PopupOutroStartEvent += OnPopupOutroStarted;
			s_popupManager.PopupOutroEndEvent += OnPopupOutroEnded;

			LoadingScreen.PreLoadLevelEvent += OnPreLevelLoad;
		}
		
		private void Unbind()
		{
			if(s_popupManager != null)
			{
				s_popupManager.PopupIntroStartEvent -= OnPopupIntroStarted;
				s_popupManager.PopupIntroEndEvent -= OnPopupIntroEnded;
				s_popupManager.PopupOutroStartEvent -= OnPopupOutroStarted;
				s_popupManager.PopupOutroEndEvent -= OnPopupOutroEnded;
			}

			LoadingScreen.PreLoadLevelEvent -= OnPreLevelLoad;
		}

		protected virtual void OnPopupIntroStarted(IPopup popup)
		{
			// The dim is turned on unless the popup's config sets hideDim.
			if(s_dimPopup != null && popupKeyTable.ContainsKey(popup))
			{
				// Popups not made by this service leave the dim as it is; each popup sets the dim
				// state for itself.
				s_dimPopup.isOn = !popupConfigTable[popupKeyTable[popup]].hideDim;
			}
			if(PopupIntroStartEvent != null)
			{
				PopupIntroStartEvent(popup);
			}
		}
		
		protected virtual void OnPopupIntroEnded(IPopup popup)
		{
			if(PopupIntroEndEvent != null)
			{
				PopupIntroEndEvent(popup);
			}
		}

		protected virtual void OnPopupOutroStarted(IPopup popup)
		{
			// The dim goes off when the stack is empty or the popup hides it.
			if(s_dimPopup != null && s_popupManager.activePopup == null)
			{
				s_dimPopup.isOn = false;
			}
			else if(s_dimPopup != null && popupKeyTable.ContainsKey(popup) && popupConfigTable[popupKeyTable[popup]].hideDim)
			{
				s_dimPopup.isOn = false;
			}

			if(PopupOutroStartEvent != null)
			{
				PopupOutroStartEvent(popup);
			}
		}
		protected virtual void OnPopupOutroEnded(IPopup popup)
		{
			// Popups this service did not create are ignored here, and their outro end is not
			// forwarded to PopupOutroEndEvent.
			if(!popupKeyTable.ContainsKey(popup))
			{
				return;
			}

			if(PopupOutroEndEvent != null)
			{
				PopupOutroEndEvent(popup);
			}
			
			string key = popupKeyTable[popup];
			PopupConfig config = popupConfigTable[key];
			
			if(config.destroyOnHide)
			{
				DestroyPopup(key);
			}
		}

		/// <summary>
		/// Creates popups for configs with cache set, skipping keys already in the table. A
		/// non-empty cacheOnScenes limits this to the listed scenes, so with ["A"] while scene "B"
		/// is active the popup is not created. cacheOnScenes must not be null.
		/// </summary>
		public virtual void CachePopups()
		{
			foreach(KeyValuePair<string, PopupConfig> kvp in popupConfigTable)
			{
				string key = kvp.Key;
				PopupConfig config = kvp.Value;

				if(keyPopupTable.ContainsKey(key))
					continue;

				if(config.cache)
				{
					if(config.cacheOnScenes.Count > 0)
					{
						if(!config.cacheOnScenes.Contains(SceneManager.GetActiveScene().name))
						{
							continue; 
						}
					}

					CreatePopup(key);
				}
			}
			
			// The dim is created only once and placed first among its siblings, so it draws behind
			// the popups.
			if(s_dimPopup == null && dimPopupPrefab)
			{
				GameObject dimPopup = Instantiate(dimPopupPrefab);
				s_dimPopup = dimPopup.GetComponent<IPopup>();
				
				dimPopup.transform.SetParent(attachPoint);
				dimPopup.transform.localPosition = Vector3.zero;
				dimPopup.transform.SetSiblingIndex(0);
			}
		}

		protected virtual void AttachPopupsToAttachPoint()
		{
			foreach(KeyValuePair<string, IPopup> kvp in keyPopupTable)
			{
				string key = kvp.Key;
				IPopup popup = kvp.Value;

				(popup as MonoBehaviour).transform.SetParent(attachPoint);
				(popup as MonoBehaviour).transform.localPosition = Vector3.zero;
				(popup as MonoBehaviour).transform.localScale = Vector3.one;
			}
			
			if(s_dimPopup != null)
			{
				(s_dimPopup as MonoBehaviour).transform.SetParent(attachPoint);
				(s_dimPopup as MonoBehaviour).transform.localPosition = Vector3.zero;
				RectTransform rt = (s_dimPopup as MonoBehaviour).GetComponent<RectTransform>();
				if(rt)
				{
					rt.anchoredPosition = Vector2.zero;
				}
				(s_dimPopup as MonoBehaviour).transform.SetSiblingIndex(0);
			}
			
		}

		/// <summary>
		/// Cached popups start inactive; GetPopup passes keepActive true. If the resource is
		/// missing or has no IPopup, nothing is added to the tables.
		/// </summary>
		private void CreatePopup(string key, bool keepActive = false)
		{
			PopupConfig config = popupConfigTable[key];
			
			GameObject popupPrefab = Resources.Load<GameObject>(config.resourcePath);
			if(popupPrefab == null)
			{
				Debug.LogError("Resource not found - "+config.resourcePath);
				return;
			}
			GameObject popupGO = Instantiate(popupPrefab);

			IPopup popup = popupGO.GetComponent<IPopup>();
			if(popup == null)
			{
				DebugLogger.LogError(popupGO.name + " is not an IPopup.");
				return;
			}
			
			keyPopupTable.Add(key, popup);
			popupKeyTable.Add(popup, key);
			
			popupGO.transform.SetParent(attachPoint);
			popupGO.transform.localPosition = Vector3.zero;
			popupGO.transform.localScale = Vector3.one;
			
			popupGO.SetActive(keepActive);
		}
		
		/// <summary>
		/// Throws if the key is absent. The game object is destroyed by Unity at the end of the
		/// frame.
		/// </summary>
		private void DestroyPopup(string key)
		{
			IPopup popup = keyPopupTable[key];
			
			keyPopupTable.Remove(key);
			popupKeyTable.Remove(popup);

			Destroy((popup as MonoBehaviour).gameObject);
		}

		/// <summary>
		/// Reuses and activates an existing instance, or creates one from the config. An unknown
		/// key returns null, and so does a popup that is not of type T.
		/// </summary>
		public T GetPopup<T>(string key) where T : class, IPopup
		{
			LogIt.Garth(this, "Found "+keyPopupTable.Count+" popup keys.");
			if(keyPopupTable.ContainsKey(key))
			{
				keyPopupTable[key].gameObject.SetActive(true);
				return keyPopupTable[key] as T;
			}
			if(!popupConfigTable.ContainsKey(key))
			{
				DebugLogger.LogError("key "+key+" cannot be found.");
				return null;
			}
			
			CreatePopup(key, true);
			
			return keyPopupTable[key] as T;
		}
		
		public void OpenPopup(IPopup popup)
		{
			s_popupManager.OpenPopup(popup);
		}

		public void QueuePopup(IPopup popup)
		{
			s_popupManager.QueuePopup(popup);
		}

		public void StackPopup(IPopup popup)
		{
			s_popupManager.StackPopup(popup);
		}

		public void ClosePopup(IPopup popup)
		{
			s_popupManager.ClosePopup(popup);
		}

		/// <summary>
		/// Follows the serialized list order and includes empty and duplicate keys, which the
		/// config table leaves out.
		/// </summary>
		public string[] GetKeys()
		{
			string[] keys = new string[popupConfigList.Count];
			for(int i = 0; i < popupConfigList.Count; i++)
			{
				keys[i] = popupConfigList[i].key;
			}
			return keys;
		}

		public int GetCount()
		{
			return popupConfigList.Count;
		}
	}
}
