/*
 * A component that only holds a loading-popup reference and a save-service reference.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sony
{
    public class Advertising : MonoBehaviour
    {
        private AdLoadingPopup loadingPopup;
        private QuameVio.ZallaVan.SaveService saveService;
    }
}
