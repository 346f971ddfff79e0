/*
 * Per-key popup settings: resource path, caching and its scenes, destroy after the outro, and dim
 * hiding.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	[Serializable]
	public class PopupConfig
	{
		public string key;
		public string resourcePath;
		public List<string> cacheOnScenes;
		public bool cache = true;
		public bool destroyOnHide;
		public bool hideDim;
	}
}
