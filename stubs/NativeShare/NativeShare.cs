// Stand-in for NativeShare (native share-sheet plugin): records each share request (Shares); no share sheet opens and nothing is sent.
using System.Collections.Generic;

public static class NativeShare
{
    public class ShareRequest
    {
        public string body;
        public string filePath;
        public string url;
        public string subject;
        public string mimeType;
    }

    private static readonly List<ShareRequest> s_shares = new List<ShareRequest>();

    public static IList<ShareRequest> Shares { get { return s_shares.AsReadOnly(); } }

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
    {
        s_shares.Add(new ShareRequest { body = body, filePath = filePath, url = url, subject = subject, mimeType = mimeType });
        UnityEngine.Debug.Log("NativeShare: " + subject + " - " + body);
    }
}
