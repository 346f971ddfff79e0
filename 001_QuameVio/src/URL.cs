using System;

public static class URL
{
	public static string GetTrimmedURL()
	{
		if (UnityEngine.Application.absoluteURL == string.Empty)
		{
			// Unity returns an empty string if it cannot parse a URL
			return string.Empty;
		}

		Uri uri = new Uri(UnityEngine.Application.absoluteURL);
		string url;
		if (uri.Query != string.Empty)
		{
			url = uri.AbsoluteUri.Replace(uri.Query, string.Empty);
		}
		else
		{
			url = uri.AbsoluteUri;
		}

		return url;
	}
}
