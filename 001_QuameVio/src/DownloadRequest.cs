using System;

/// <summary>
/// Immutable request value; the setters are private, so only the constructors set the fields.
/// </summary>
public struct DownloadRequest
{
	/// <summary>
	/// Priority is left at its default value when this overload is used.
	/// </summary>
	public DownloadRequest(string filenameWithExt, Action<CdnResult> callback) : this()
	{
		Filename = filenameWithExt;
		ResultCallback = callback;
	}

	public DownloadRequest(string filenameWithExt, Action<CdnResult> callback, Priority priority) : this()
	{
		Filename = filenameWithExt;
		ResultCallback = callback;
		Priority = priority;
	}
	/// <summary>
	/// Gets the filename (or encrypted resource name w/ extension).  If any version is acceptable, Request the filename without the version (e.g. narvleader.png).  If a specific version is needed, request that version of the filename (e.g. narvleader.png@42)
	/// </summary>
	public string Filename { get; private set; }

	public Action<CdnResult> ResultCallback { get; private set; }

	public Priority Priority { get; private set; }


}
