using System;

namespace QuameVio.ZallaVan
{
	// Level-designer data of WorldMapPathMoreSettings, one per world; no code reads its contents.
	[Serializable]
	public class StartEndPoint
	{
	}
}
