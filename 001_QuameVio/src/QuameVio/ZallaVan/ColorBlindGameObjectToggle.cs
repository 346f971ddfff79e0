/*
 * On Awake, shows the non-colour-blind object and hides the colour-blind one; both fields must be
 * assigned.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class ColorBlindGameObjectToggle : MonoBehaviour
    {

        public GameObject nonColorBlindGameObject;
        public GameObject colorBlindGameObject;

        void Awake()
        {
            nonColorBlindGameObject.SetActive(true);
            colorBlindGameObject.SetActive(false);
        }
    };
}
