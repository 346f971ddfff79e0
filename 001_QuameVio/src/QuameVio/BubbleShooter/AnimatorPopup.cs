/*
 * A popup whose visibility follows a bool parameter on its Animator. Setting isOn writes that
 * parameter. State machine behaviours on the intro and outro states call the Dispatch methods,
 * which update the transition flags and interactability and then raise the events. When the outro
 * ends with the popup off, or one frame after Start while it is off, Hide disables the animator
 * and every enabled child graphic, renderer and particle renderer, and records each one. Show,
 * which runs whenever isOn is set to true, re-enables exactly the recorded components.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class AnimatorPopup : MonoBehaviour, IPopup
	{
		[SerializeField]
		protected Animator animator;
		[SerializeField]
		protected string isOnParameter;
		[SerializeField]
		protected CanvasGroup canvasGroup;
		private Graphic[] graphics;
		private Renderer[] renderers;
		private ParticleSystemRenderer[] particleRenderers;

		public event Action<IPopup> IntroStartEvent;
	    public event Action<IPopup> IntroEndEvent;
	    public event Action<IPopup> OutroStartEvent ;
		public event Action<IPopup> OutroEndEvent;

	    /// <summary>
	    /// True from OnIntroStart until OnIntroEnd; isTransitioningOut works the same way for the
	    /// outro.
	    /// </summary>
	    public bool isTransitioningIn { get; private set; }

	    public bool isTransitioningOut { get; private set; }

		public bool gameObjectActive
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public virtual void ClearListeners()
		{
			if(GetType() != typeof(AnimatorPopup))
				LogIt.Error(this,"Not implemented yet.");
		}

		public void ResetPopup()
		{
			LogIt.Error(this,"Not implemented yet.");
		}

		private bool m_isOn;
		/// <summary>
		/// Show runs before the parameter is written, so the animator and components disabled by
		/// Hide are back on before the intro plays. Setting false does not hide anything at once;
		/// hiding waits for OnOutroEnd.
		/// </summary>
		public virtual bool isOn
		{
			get { return m_isOn; }
			set
			{
				m_isOn = value;
				if(m_isOn)
				{
					Show();
				}
				animator.SetBool(isOnParameter, m_isOn);
			}
		}
		/// <summary>
		/// The interactability callers ask for. The canvas group is forced off during transitions
		/// and set from this value again when the intro ends.
		/// </summary>
		private bool m_interactable = true;
		public virtual bool interactable
		{
			get { return m_interactable; }
			set
			{
				m_interactable = value;
				if(canvasGroup != null)
				{
					canvasGroup.interactable = m_interactable;
				}
			}
		}

		/// <summary>
		/// Waits one frame before deciding. If nothing has set isOn by then, the popup is hidden.
		/// </summary>
		private IEnumerator Start()
		{
			yield return null;

			if(!isOn)
			{
				Hide();
			}
		}

		/// <summary>
		/// Called by the intro state behaviour. The internal hook runs before subscribers, so
		/// listeners already see the updated flags; the other three Dispatch methods follow the
		/// same order.
		/// </summary>
		public void DispatchIntroStartEvent()
		{
			OnIntroStart();
			if(IntroStartEvent != null)
			{
				IntroStartEvent(this);
			}
		}

		public void DispatchIntroEndEvent()
		{
			OnIntroEnd();
			if(IntroEndEvent != null)
			{
				IntroEndEvent(this);
			}
		}

		public void DispatchOutroStartEvent()
		{
			OnOutroStart();
			if(OutroStartEvent != null)
			{
				OutroStartEvent(this);
			}
		}

		public void DispatchOutroEndEvent()
		{
			OnOutroEnd();
			if(OutroEndEvent != null)
			{
				OutroEndEvent(this);
			}
		}

		protected virtual void OnIntroStart()
		{
			// Going through the isOn setter also runs Show and rewrites the animator bool. An
			// intro entered by the animator alone therefore still leaves the popup visible and
			// marked on.
			isOn = true;
			isTransitioningIn = true;

			if(canvasGroup)
			{
				canvasGroup.interactable = false;
			}
		}

		protected virtual void OnIntroEnd()
		{
			isTransitioningIn = false;

			if(canvasGroup)
			{
				// Equivalent to m_interactable, so a popup made non-interactable stays that way
				// after the intro.
				canvasGroup.interactable = true && m_interactable;
			}
		}

		protected virtual void OnOutroStart()
		{
			isOn = false;
			isTransitioningOut = true;

			if(canvasGroup)
			{
				canvasGroup.interactable = false;
			}
		}

		protected virtual void OnOutroEnd()
		{
			isTransitioningOut = false;

			// If isOn was set back to true during the outro, the popup stays visible.
			if(!m_isOn)
			{
				Hide();
			}
		}

		/// <summary>
		/// Record only the components Hide turned off, so Show does not enable components that were
		/// already disabled for other reasons.
		/// </summary>
		private List<Graphic> m_hiddenGraphics;
		private List<Graphic> hiddenGraphics
		{
			get
			{
				if(m_hiddenGraphics == null)
				{
					m_hiddenGraphics = new List<Graphic>();
				}
				return m_hiddenGraphics;
			}
		}
		private List<Renderer> m_hiddenRenderers;
		private List<Renderer> hiddenRenderers
		{
			get
			{
				if(m_hiddenRenderers == null)
				{
					m_hiddenRenderers = new List<Renderer>();
				}
				return m_hiddenRenderers;
			}
		}
		private List<ParticleSystemRenderer> m_hiddenParticleRenderers;
		private List<ParticleSystemRenderer> hiddenParticleRenderers
		{
			get
			{
				if(m_hiddenParticleRenderers == null)
				{
					m_hiddenParticleRenderers = new List<ParticleSystemRenderer>();
				}
				return m_hiddenParticleRenderers;
			}
		}

		private bool hidden = false;
		private CanvasGroup raycastDisabledCanvasGroup;
		
		/// <summary>
		/// Hide the Popup and its children so that it does not take up draw calls.
		/// </summary>
		protected virtual void Hide()
		{
			if(hidden || animator == null)
			{
				return;
			}
			
			animator.enabled = false;
			
			// Each child array is collected once, including inactive children, on the first Hide.
			// Children added later are not covered.
			if(graphics == null)
				graphics = GetComponentsInChildren<Graphic>(true);
			
			foreach(Graphic graphic in graphics) 
			{
				// Unity's overloaded null test also skips components destroyed since the array was
				// collected.
				if (!graphic)
					continue;

				if(graphic.enabled)
				{
					hiddenGraphics.Add(graphic);
					graphic.enabled = false;
				}
			}
			
			if(renderers == null)
				renderers = GetComponentsInChildren<Renderer>(true);
			
			foreach(Renderer renderer in renderers)
			{
				if (!renderer)
					continue;

				if(renderer.enabled)
				{
					hiddenRenderers.Add(renderer);
					renderer.enabled = false;
				}
			}
			
			if(particleRenderers == null)
				particleRenderers = GetComponentsInChildren<ParticleSystemRenderer>(true);
			
			foreach(ParticleSystemRenderer particleRenderer in particleRenderers)
			{
				if (!particleRenderer)
					continue;

				if(particleRenderer.enabled)
				{
					hiddenParticleRenderers.Add(particleRenderer);
					particleRenderer.enabled = false;
				}
			}
			
			// Remembers the canvas group so Show restores blocksRaycasts only when Hide was the
			// one that turned it off.
			if(canvasGroup && canvasGroup.blocksRaycasts)
			{
				raycastDisabledCanvasGroup = canvasGroup;
				raycastDisabledCanvasGroup.blocksRaycasts = false;
			}
		}
		
		/// <summary>
		/// Show the popup and all children and components that were hidden using the Hide method.
		/// </summary>
		protected virtual void Show()
		{
			if (animator)
			{
				animator.enabled = true;
			}

			foreach(Graphic graphic in hiddenGraphics)
			{
				if (graphic)
				{
					graphic.enabled = true;
				}
			}
			
			foreach(Renderer renderer in hiddenRenderers)
			{
				if (renderer)
				{
					renderer.enabled = true;
				}
			}
			
			foreach(ParticleSystemRenderer particleRenderer in hiddenParticleRenderers)
			{
				if (particleRenderer)
				{
					particleRenderer.enabled = true;
				}
			}
			
			if (raycastDisabledCanvasGroup)
			{
				raycastDisabledCanvasGroup.blocksRaycasts = true;
			}
			
			hiddenGraphics.Clear();
			hiddenRenderers.Clear();
			hiddenParticleRenderers.Clear();

			// Snaps each toggle's graphic alpha to 1 when the toggle is on and 0 when it is off,
			// right after the re-enable.
			Toggle[] toggles = GetComponentsInChildren<Toggle>(true);
			foreach(Toggle toggle in toggles)
			{
				if (toggle.graphic)
				{
					toggle.graphic.canvasRenderer.SetAlpha(toggle.isOn ? 1f : 0f);
				}
			}
		}

		protected virtual void Update()
		{
			// Checked every frame; fires once when Escape is released. OnBackButton is empty
			// unless a subclass overrides it.
			if(Input.GetKeyUp(KeyCode.Escape))
			{
				OnBackButton();
			}
		}

		protected virtual void OnBackButton()
		{
			//virtual method
		}

		GameObject IPopup.gameObject
		{
			get { return this.gameObject; }
		}
	}
}
