/*
 * Exposes a pointer-down on this UI object as an inspector-assignable UnityEvent, fired on press
 * instead of release or click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

namespace QuameVio.ZallaVan
{
	public class PressHandler : MonoBehaviour, IPointerDownHandler
	{
		[Serializable]
		public class ButtonPressEvent : UnityEvent {}
		public ButtonPressEvent OnPress = new ButtonPressEvent();

		public void OnPointerDown(PointerEventData eventData)
		{
			OnPress.Invoke();
		}
	}
}
