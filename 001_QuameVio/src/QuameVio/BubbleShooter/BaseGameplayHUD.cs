/*
 * Drives the in-level score display and pause button for a BubbleShooter. Init parents the HUD
 * under the UI camera, fetches the score meter and score text components from the
 * inspector-assigned objects, then Setup places the star marks and Bind subscribes to score
 * changes and pause clicks. Each score change writes the raw score to the text and the ratio of
 * score to starScore3 to the meter, while pause clicks are re-raised as PauseButtonClickEvent.
 * isOn and interactable pass through to the AnimatorPopup. scoreMeter and scoreText are assigned
 * only in Init, so Init must run before any score change arrives.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Generic component to be used to define gameplay HUD.
    /// </summary>
    public class BaseGameplayHUD : MonoBehaviour
    {
        public event Action PauseButtonClickEvent;

        public bool isOn
        {
            get
            {
                return animatorPopup.isOn;
            }
            set
            {
                animatorPopup.isOn = value;
            }
        }

        public Camera uiCamera
        {
            get
            {
                return canvas.worldCamera;
            }

            set
            {
                canvas.worldCamera = value;
            }
        }

        public bool interactable
        {
            get { return m_interactable; }
            // The setter keeps m_interactable and animatorPopup in step, but the getter reads only
            // the field, so a change made on animatorPopup directly is not seen here.
            set
            {
                m_interactable = value;
                animatorPopup.interactable = m_interactable;
            }
        }

        [SerializeField]
        protected Button pauseButton;
        [SerializeField]
        private GameObject scoreMeterObject; //Used to initialize scoreMeter from inspector
        [SerializeField]
        private GameObject scoreTextObject; //Used to initialize scoreText from inspector

        protected IScoreMeter scoreMeter;
        protected IUITextInteger scoreText;

        public Canvas canvas;
        public CanvasGroup canvasGroup;
        public AnimatorPopup animatorPopup;

        private bool m_interactable = true;

        protected BubbleShooter bShooter
        {
            get; set;
        }

        public virtual void Init(Camera uiCamera, BubbleShooter bubbleShooter)
        {
            transform.SetParent(uiCamera.transform);
            // Sibling index 0 makes the HUD the first child under the camera's transform.
            transform.SetSiblingIndex(0);

            canvas.worldCamera = uiCamera;

            bShooter = bubbleShooter;
            scoreMeter = scoreMeterObject.GetComponent<IScoreMeter>();
            scoreText = scoreTextObject.GetComponent<IUITextInteger>();

            Setup();
            Bind();
        }

        protected virtual void Setup()
        {
            // Star marks are fractions of starScore3, e.g. thresholds 1000, 2000 and 4000 give
            // 0.25, 0.5 and 1. Float division means a starScore3 of zero yields NaN or infinity
            // rather than an exception.
            scoreMeter.star1Fill = (float)bShooter.starScore1 / (float)bShooter.starScore3;
            scoreMeter.star2Fill = (float)bShooter.starScore2 / (float)bShooter.starScore3;
            scoreMeter.star3Fill = (float)bShooter.starScore3 / (float)bShooter.starScore3;
        }

        protected virtual void OnDestroy()
        {
            UnBind();
        }

        protected virtual void Bind()
        {
            bShooter.ScoreChangedEvent += OnScoreChanged;
            pauseButton.onClick.AddListener(OnPauseClicked);
        }

        /// <summary>
        /// The null checks let OnDestroy run on a HUD whose Init never ran; pauseButton uses
        /// Unity's implicit bool, so a destroyed button is skipped too.
        /// </summary>
        protected virtual void UnBind()
        {
            if (bShooter != null)
            {
                bShooter.ScoreChangedEvent -= OnScoreChanged;
            }

            if (pauseButton)
            {
                pauseButton.onClick.RemoveListener(OnPauseClicked);
            }
        }

        protected void OnPauseClicked()
        {
            if (PauseButtonClickEvent != null)
            {
                PauseButtonClickEvent.Invoke();
            }
        }

        private void OnScoreChanged(int score)
        {
            // The text shows the event's value while the meter reads bShooter.score, e.g. score
            // 1500 with starScore3 3000 fills 0.5; nothing clamps it, so scores above starScore3
            // go past 1.
            scoreText.amount = score;

            //Updating the score meter
            scoreMeter.fillAmount = (float)bShooter.score / (float)bShooter.starScore3;
        }
    }

    /// <summary>
    /// Exposes the shooter typed as T; the as cast gives null if the shooter passed to Init is not
    /// a T.
    /// </summary>
    public class GenericGameplayHUD<T> : BaseGameplayHUD where T : BubbleShooter
    {
        public T bubbleShooter
        {
            get
            {
                return bShooter as T;
            }
        }
    }
}
