/*
 * Maps a file name with its extension to that file's path in the local cache.
 */
namespace QuameVio.ServerService
{
	public interface IDownloadManager
	{
		string GetLocalPath(string filenameWithExtension);
	}
}
