/*
 * Shows either the not-now text or the play text, chosen by the TITLE_SCREEN_PLAY_BUTTON constant,
 * where 0 selects not-now. The choice is applied at Start and again each time the constants finish
 * loading.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
    public class TitlePlayButtonABTest : MonoBehaviour {
        [SerializeField]
        Text m_notNowButton;
        [SerializeField]
        Text m_playButton;

        // Start is called before the first frame update
        void Start()
        {
            UpdateText();
            // Subscribing keeps the choice current if constants load after Start. OnDestroy
            // removes the handler so the static event holds no destroyed object.
            GameConstants.ConstantsLoadedEvent += UpdateText;
        }

        // Update is called once per frame
        void Update()
        {
        
        }
        void OnDestroy()
        {
            GameConstants.ConstantsLoadedEvent -= UpdateText;
        }

        void UpdateText()
        {
            if(GameConstants.ints["TITLE_SCREEN_PLAY_BUTTON"] == 0)
            {
                m_notNowButton.gameObject.SetActive(true);
                m_playButton.gameObject.SetActive(false);
            }
            else
            {
                m_notNowButton.gameObject.SetActive(false);
                m_playButton.gameObject.SetActive(true);
            }
        }
    }
}
