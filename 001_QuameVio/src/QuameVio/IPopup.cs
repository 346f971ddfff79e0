/*
 * Contract a popup service drives: on, interactable and active flags, transition state, and events
 * for the start and end of intro and outro.
 */
using System;
using UnityEngine;

namespace QuameVio
{
	public interface IPopup
	{
		bool isOn { get; set; }
		bool interactable { get; set; }
		bool isTransitioningIn { get; }
		bool isTransitioningOut { get; }
		bool gameObjectActive { get; set; }
		GameObject gameObject { get; }

		event Action<IPopup> IntroStartEvent;
		event Action<IPopup> IntroEndEvent;
		event Action<IPopup> OutroStartEvent;
		event Action<IPopup> OutroEndEvent;

		void ClearListeners();
		void ResetPopup();
	}
}
