using System.Collections.Generic;
using QuameVio.ServerService;
using UnityEngine;

// NOTE: "remoteValue" is what comes from the server -- e.g., the version of Unity Remote Settings set on the website.

namespace QuameVio
{
	/// <summary>
	/// This class is a wrapper for the Unity.RemoteSettings. The TryGetInt and TryGetString help to get
	/// the remote settings values. If no value is available, default value is returned.
	/// </summary>
	public class UnityRemoteSettings
	{
		private readonly Dictionary<string, string> _stringDefaults;
		private readonly Dictionary<string, int> _integerDefaults;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stringDefaults">Default values for string</param>
		/// <param name="integerDefaults">Default values for integer</param>
		public UnityRemoteSettings(Dictionary<string, string> stringDefaults, Dictionary<string, int> integerDefaults)
		{
			_stringDefaults = stringDefaults;
			_integerDefaults = integerDefaults;

			if (_stringDefaults == null)
				_stringDefaults = new Dictionary<string, string>();
			if (_integerDefaults == null)
				_integerDefaults = new Dictionary<string, int>();
		}

		/// <summary>
		/// Try to get an Int out of the RemoteSettings. 
		/// If the remote settings don't have your value back from the server, remoteValue will be the default value, if one is set.
		/// </summary>
		/// <param name="key">Key name for Unitty remote settings</param>
		/// <param name="remoteValue">The value, as returned by the server.</param>
		/// <returns>true if the remote value is found, false otherwise.</returns>
		public bool TryGetInt(string key, out int remoteValue)
		{
			if (string.IsNullOrEmpty(key))
			{
				LogIt.Error(this, "Cannot TryGetInt a null or empty key.");
				remoteValue = 0;
				return false;
			}

			int overriddenValue = 0;

			if (_integerDefaults.TryGetValue(key, out overriddenValue))
			{
				remoteValue = RemoteSettings.GetInt(key, overriddenValue);
				return RemoteSettings.HasKey(key);
			}
			else
			{
				remoteValue = RemoteSettings.GetInt(key);
				return RemoteSettings.HasKey(key);
			}
		}

		/// <summary>
		/// Try to get a string out of the RemoteSettings. 
		/// If the remote settings don't have your value back from the server, remoteValue will be the default value, if one is set.
		/// </summary>
		/// <param name="key">Key name for Unitty remote settings</param>
		/// <param name="remoteValue">The value, as returned by the server.</param>
		/// <returns>true if the remote value is found, false otherwise.</returns>
		public bool TryGetString(string key, out string remoteValue)
		{
			if (string.IsNullOrEmpty(key))
			{
				LogIt.Error(this, "Cannot TryGetInt a null or empty key.");
				remoteValue = null;
				return false;
			}

			string overriddenValue = null;

			if (_stringDefaults.TryGetValue(key, out overriddenValue))
			{
				remoteValue = RemoteSettings.GetString(key, overriddenValue);
				return RemoteSettings.HasKey(key);
			}
			else
			{
				remoteValue = RemoteSettings.GetString(key);
				return RemoteSettings.HasKey(key);
			}
		}
	}
}
