// Stand-in for Facebook.Unity.Settings.FacebookSettings (Facebook SDK for Unity): the app ids, from the Resources asset "FacebookSettings" when one exists, else the SDK's defaults.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity.Settings
{
    public class FacebookSettings : ScriptableObject
    {
        [SerializeField] private int selectedAppIndex = 0;
        [SerializeField] private List<string> appIds = new List<string> { "0" };

        static FacebookSettings s_Instance;

        static FacebookSettings Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = Resources.Load<FacebookSettings>("FacebookSettings");
                if (s_Instance == null) s_Instance = CreateInstance<FacebookSettings>();
                return s_Instance;
            }
        }

        public static int SelectedAppIndex { get { return Instance.selectedAppIndex; } set { Instance.selectedAppIndex = value; } }
        public static List<string> AppIds { get { return Instance.appIds; } set { Instance.appIds = value; } }
    }
}
