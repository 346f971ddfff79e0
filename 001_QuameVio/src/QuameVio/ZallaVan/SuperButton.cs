/*
 * Wraps the super button, which is a UI Button, a fill meter and an Animator, all reacting to a
 * 0–1 fill value. Setting fillAmount clamps the value. Only when it actually changes does the
 * setter pick an animator trigger and a sound from the direction and size of the change. The
 * meter's value is assigned on every set. Reaching full can fire the click path by itself,
 * depending on a game constant. Clicks from the button and from that automatic path are both
 * surfaced through ClickEvent.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
    public class SuperButton : MonoBehaviour {
        public Button button;

        [SerializeField]
        private ImageFillMeter fillMeter;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private string gainParameter = "Gain";

        [SerializeField]
        private string drainParameter = "Lose";

        [SerializeField]
        private string fullParameter = "Full";

        public AudioClip fillSfxShort;
        public AudioClip fillSfxMedium;
        public AudioClip fillSfxLong;
        
        [Range(0, 1)]
        [SerializeField]
        [Tooltip("shortMax and mediumMax will be swapped if shortMax is bigger then mediumMax")]
        private float shortMax = 0.25f;

        [Range(0, 1)]
        [SerializeField]
        [Tooltip("shortMax and mediumMax will be swapped if shortMax is bigger then mediumMax")]
        private float mediumMax = 0.40f;

        public AudioClip drainSfx;
        public AudioClip readySfx;
		


        /// <summary>
        /// Always within 0–1, because the setter clamps before storing.
        /// </summary>
        private float m_fillAmount;

        public event System.Action ClickEvent;

        public ImageFillMeter FillMeter { get { return fillMeter; } }

        public bool interactable
        {
            get { return button.interactable; }
            set { button.interactable = value; }
        }

        public float fillAmount
        {
            get { return m_fillAmount; }

            set
            {
                float oldFillAmount = m_fillAmount;
                // Clamp01 turns 1.3 into 1 and −0.2 into 0, so the full-to-empty check below can
                // compare exactly.
                m_fillAmount = Mathf.Clamp01(value);



                if (m_fillAmount != oldFillAmount)
                {
                    // A drop straight from full to empty gets no trigger and no drain sound. The
                    // Full flag and the meter value are still updated below.
                    if (oldFillAmount == 1.0f && m_fillAmount == 0.0f)
                    {
						//do nothing when it is the end of super spin feature (i.e. end/drain it)

                    }
                    else if (m_fillAmount > oldFillAmount)
                    {
                        // Runs only on a rise, so staying at 1 never fires again. Each climb to
                        // full counts one charged spin.
                        if (m_fillAmount >= 1.0f)
                        {
                            // When this constant is 0, reaching full acts as if the button had
                            // been clicked.
                            if(GameConstants.ints["CLICK_TO_ACTIVATE_SUPER_ACTIVE"] == 0)
                            {
                                OnButtonClicked();
                            }
                           
                            UserLevelStats.spinsCharged++;
                        }

                        // Default meter transition time, replaced by the clip's length if a sound
                        // plays.
                        fillMeter.transitionDuration = 0.5f;
                        animator.SetTrigger(gainParameter);

                        AudioClip sfxToPlay = null;
						
						//*** introduce swapping here since i cant control what is in the inspector...these can be switched in prefab
                        if(shortMax > mediumMax) {
							float temp = shortMax;
							shortMax = mediumMax;
							mediumMax = temp;
						}
                        // Picks a clip by the size of the rise. With the default thresholds, a
                        // rise of 0.2 uses the short clip, 0.3 the medium clip and 0.6 the long
                        // clip.
                        if (fillSfxShort && ((m_fillAmount - oldFillAmount) <= shortMax))
                        {
                            sfxToPlay = fillSfxShort;
                        }
                        else if (fillSfxMedium && ((m_fillAmount - oldFillAmount) <= mediumMax))
                        {
                            sfxToPlay = fillSfxMedium;
                        }
                        else if (fillSfxLong && ((m_fillAmount - oldFillAmount) > mediumMax))
                        {
                            sfxToPlay = fillSfxLong;
                        }

                        // If the clip for that band is not assigned, falls back to the short clip
                        // when one is.
                        if (!sfxToPlay && fillSfxShort)
                        {
                            sfxToPlay = fillSfxShort;
                        }

                        // Sound is skipped while the component is inactive, and the meter then
                        // keeps the 0.5 s transition.
                        if (sfxToPlay && isActiveAndEnabled)
                        {
                            fillMeter.transitionDuration = sfxToPlay.length;
                            AudioManager.instance.PlaySoundEffect(sfxToPlay);
                        }

                    }
                    else if (m_fillAmount < oldFillAmount)
                    {
                        animator.SetTrigger(drainParameter);
                        if (drainSfx && isActiveAndEnabled)
                        {
                            AudioManager.instance.PlaySoundEffect(drainSfx);
                        }
                        fillMeter.transitionDuration = 0.5f;
                    }

                    // Set on every change, so the full state clears on any drop below 1, including
                    // the full-to-empty case.
                    animator.SetBool(fullParameter, m_fillAmount >= 1.0f);

                    // Also fires on the same set that first reaches full, alongside the fill
                    // sound.
                    if (m_fillAmount >= 1.0f && readySfx && isActiveAndEnabled)
                    {
                        AudioManager.instance.PlaySoundEffect(readySfx);
                    }

                }


                // Assigned even when the value is unchanged.
                fillMeter.fillAmount = m_fillAmount;
            }
        }

        void OnEnable()
        {
            button.onClick.AddListener(OnButtonClicked);
            
        }
       
        void OnDisable()
        {
            button.onClick.RemoveListener(OnButtonClicked);
           
        }

        /// <summary>
        /// Public so code can trigger it as well as the button. It does nothing if no handler is
        /// attached.
        /// </summary>
        public void OnButtonClicked()
        {

            if (ClickEvent != null)
                ClickEvent();
        }

        
    }
}
