using QuameVio.ServerService;
using UnityEngine;

/// <summary>
/// Asks the download manager for a file as soon as it is created; yield it in a coroutine to wait
/// until the file is cached (LocalPath) or the request failed (Error).
/// </summary>
public class CdnRequest : CustomYieldInstruction
{
	private bool m_isDone;

	public CdnRequest(string filenameWithExtension, Priority priority)
	{
		Filename = filenameWithExtension;

		if (string.IsNullOrEmpty(filenameWithExtension))
		{
			OnResult(new CdnResult(null, "Cannot request a null or empty filename."));
			return;
		}

		IPriorityDownloadManager downloadManager = DownloadManager.Instance;
		if (downloadManager == null)
		{
			OnResult(new CdnResult(null, "No download manager for " + filenameWithExtension));
			return;
		}

		downloadManager.GetLocalPathAsync(new DownloadRequest(filenameWithExtension, OnResult, priority));
	}

	public string Filename { get; private set; }

	public string LocalPath { get; private set; }

	public string Error { get; private set; }

	public override bool keepWaiting { get { return !m_isDone; } }

	private void OnResult(CdnResult result)
	{
		if (result == null)
		{
			Error = "null result for " + Filename;
		}
		else
		{
			LocalPath = result.LocalPath;
			Error = result.Error;
		}
		m_isDone = true;
	}
}
