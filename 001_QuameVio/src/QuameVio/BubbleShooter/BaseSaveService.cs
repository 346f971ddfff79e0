using UnityEngine;

namespace QuameVio.BubbleShooter
{
	// Holds the active user's save. Init (run from Awake) loads it through the local saver, or starts
	// a new one from GetNewSave; Save writes it through the current saver, which a subclass or a
	// login may replace (null falls back to the local one). The active user is kept in PlayerPrefs,
	// so the next launch loads the same save.
	public abstract class BaseSaveService<T> : MonoBehaviour where T : class, IPlayerData
	{
		private const string ActiveUserKey = "SaveService.activeUser";
		private const string DefaultUser = "local";

		private static string s_activeUser;

		public static string activeUser
		{
			get
			{
				if (s_activeUser == null)
				{
					s_activeUser = PlayerPrefs.GetString(ActiveUserKey, DefaultUser);
				}
				return s_activeUser;
			}
		}

		public LocalSaver<T> saver;

		private readonly LocalSaver<T> m_localSaver = new LocalSaver<T>();
		private T m_playerData;

		public T playerData
		{
			get
			{
				if (m_playerData == null)
				{
					Load();
				}
				return m_playerData;
			}
		}

		public abstract T GetNewSave();

		protected virtual void Awake()
		{
			Init();
		}

		protected virtual void Init()
		{
			Load();
		}

		public void Load()
		{
			T loaded = m_localSaver.Load(activeUser);
			m_playerData = loaded != null ? loaded : GetNewSave();
		}

		public void Save()
		{
			if (m_playerData == null)
			{
				return;
			}
			(saver != null ? saver : m_localSaver).Save(activeUser, m_playerData);
		}

		// Makes userId the owner of the live save: later saves go to that user, and the next launch
		// loads that user's save.
		public void SetUser(string userId)
		{
			s_activeUser = string.IsNullOrEmpty(userId) ? DefaultUser : userId;
			PlayerPrefs.SetString(ActiveUserKey, s_activeUser);
			PlayerPrefs.Save();
		}
	}
}
