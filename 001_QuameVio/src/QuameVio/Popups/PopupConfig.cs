/*
 * Serializable settings for one popup: lookup key, resource path, caching flag and scene list, and
 * hide behaviour.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.Popups
{
	[Serializable]
	public struct PopupConfig
	{
		public string Key;
		public string ResourcePath;
		public bool Cache;
		public List<string> CacheOnScenes;
		public bool DestroyOnHide;
		public bool HideDim;
	}
}
