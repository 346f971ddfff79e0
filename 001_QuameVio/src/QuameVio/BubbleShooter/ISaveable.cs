using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Something whose state is kept in level files as key/value pairs.
	/// </summary>
	public interface ISaveable
	{
		Dictionary<string, object> GetSaveData();
		void Load(Dictionary<string, object> saveData);
	}
}
