/*
 * A ScriptableObject asset type that stores popup configs, generic open and close sounds, and a
 * loading indicator prefab as public serialized fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Popups
{
    public class PopupSettings : ScriptableObject
    {
        [SerializeField] public List<PopupConfig> m_popupConfigs;
        [SerializeField] public AudioClip m_genericPopupOpenSFX;
        [SerializeField] public AudioClip m_genericPopupCloseSFX;
        [SerializeField] public GameObject m_loadingIndicatorObject;
    }
}
