/// <summary>
/// Outcome of a CDN request: the local path of the cached file, or an error.
/// </summary>
public class CdnResult
{
	public CdnResult(string localPath)
	{
		LocalPath = localPath;
	}

	public CdnResult(string localPath, string error)
	{
		LocalPath = localPath;
		Error = error;
	}

	public string LocalPath { get; private set; }

	public string Error { get; private set; }
}
