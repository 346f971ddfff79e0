using UnityEngine;
using FullInspector;
namespace QuameVio.ZallaVan
{
	public class SonyBackendSaver : QuameVio.BubbleShooter.LocalSaver<PlayerData>
	{
		bool isSaving = false;

		public override void Save (string userId, PlayerData playerData)
		{
			base.Save (userId, playerData);
			
			if (isSaving) {
				DebugLogger.Log ("Still trying to finish last save. This save will be ignored.");
				return;
			}
			
			isSaving = true;
			
			var serializedPlayer = SerializationHelpers.SerializeToContent<PlayerData,JsonNetSerializer> (playerData);
#if (UNITY_WEBGL && !UNITY_EDITOR)
			isSaving = false;
			return;
#endif
			SonyBackendRunner.SavePlayerData (playerData,
		                                  (bool success) => {
				if (success) {
					DebugLogger.Log ("Sony Saving Successful");
				} else {
					DebugLogger.Log ("Sony Saving Failed");
				}
				isSaving = false;
			});
		}  
	}
	
}
