/*
 * Lifecycle states that PriorityDownloadManager records for the files it tracks.
 */
namespace QuameVio.ServerService
{
	public enum FileStateEnum
	{
		NotQueued,
		Queued,
		Downloading,
		SavingLocally,
		Ready,
		UnverifiedLocal,
		Processing
	}
}
