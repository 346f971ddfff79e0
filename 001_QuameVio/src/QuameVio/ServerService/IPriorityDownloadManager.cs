/*
 * Extends path lookup with request-based async lookup, listings of downloaded and CDN files, and
 * the cache directory.
 */
using System.Collections.Generic;

namespace QuameVio.ServerService
{
	public interface IPriorityDownloadManager : IDownloadManager
	{
		void GetLocalPathAsync(DownloadRequest request);

		List<string> GetAllDownloadedFiles();

		string[] GetAllFilesOnCdn();

		string CachePath { get; }
	}
}
