using UnityEngine;

// Cannot open new URLs from WebGL that don't funnel through Unity as they are treated as popups - 
// therefore have to use javascript host to open these links
// (thus the reason behind this library class)
namespace QuameVio.ZallaVan
{ 
    public static class URLOpener
    {
        /// <summary>
        /// Every platform, WebGL included, opens through Application.OpenURL.
        /// </summary>
        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        private static void OpenLinkJSPlugin(string url)
        {
        }
    }
}
