namespace QuameVio.ServerService
{
	/// <summary>
	/// Provides APIs for locating local resource on disk, or downloading from Content Delivery Server.  Prioritizes cached resources, and downloads outdated resources in the background.
	/// </summary>
	public class DownloadManager : IPriorityDownloadManager
	{
		/// <summary>
		/// Gets the instance of the singleton, used to access all APIs.
		/// </summary>
		public static IPriorityDownloadManager Instance { get { return PriorityDownloadManager.Instance; } }

		/// <summary>
		/// Gets the full path of a named resource from the cache, if it exists.  If requesting a specific version, it will be returned.  Otherwise, the most recent version, if any, will be returned.
		/// </summary>
		/// <param name="filenameWithExtension">Filename with extension to identify resource (e.g. myteamslogo.png @37 )</param>
		/// <returns>Full path of the named item on disk, if it exists (e.g. /Downloads/myteamslogo.png).  Returns an empty string if no items are cached by that name.</returns>
		[System.Obsolete("Use CdnRequest in a coroutine!")]
		public string GetLocalPath(string filenameWithExtension)
		{
			// Forwards to the PriorityDownloadManager singleton; this class holds no state, so
			// every instance shares the same cache and queue.
			return Instance.GetLocalPath(filenameWithExtension);
		}

		/// <summary>
		/// Checks to see if a named resource has been cached, and calls the DownloadResultCallback (if non-null).  Starts a download if a named item is unavailable.
		/// </summary>
		/// <param name="request">A request with optional filename and optional result callback.  If the filename is null or the callback is null, the timestamps file will be downloaded.</param>
		public void GetLocalPathAsync(DownloadRequest request)
		{
			// The result arrives through the request's callback, not a return value, so callers
			// must not expect a path once this call returns.
			Instance.GetLocalPathAsync(request);
		}

		/// <summary>
		/// Gets all downloaded files.
		/// </summary>
		public System.Collections.Generic.List<string> GetAllDownloadedFiles()
		{
			return Instance.GetAllDownloadedFiles();
		}

		/// <summary>
		/// Gets all files currently existing on the CDN.
		/// </summary>
		public string[] GetAllFilesOnCdn()
		{
			return Instance.GetAllFilesOnCdn();
		}
		/// <summary>
		/// Read from the singleton on each access, so the value follows whatever the singleton
		/// reports at that time.
		/// </summary>
		public string CachePath
		{
			get
			{
				return Instance.CachePath;
			}
		}
	}
}
