using System;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	// Banner art for one kind of event entry, set in the inspector.
	[Serializable]
	public class EventDisplayImageType
	{
		public EventDisplayTypeEnum EventType;
		public Sprite BkgImage;
	}
}
