/*
 * Serializable settings for one Facebook app build, edited in the Inspector: the name, the app id
 * and OgHeartId, all read-only to code.
 */
using System;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    [Serializable]
    public class FacebookBuildInfo
    {
        [SerializeField] private string _appName;
        [SerializeField] private string _appId;
        [SerializeField] private string _ogHeartId;

        public string AppName { get { return _appName; } }
        public string AppId { get { return _appId; } }
        public string OgHeartId { get { return _ogHeartId; } }
    }
}
