/*
 * Tracks one in-app message request at a time. Request fires a Swrve named event and marks the
 * state CHECKING; a four-frame timeout then dismisses unless something has set the state to
 * DISPLAYED. Dismissal waits a frame, reports whether a message was displayed and resets to IDLE.
 * The static methods use the instance stored by Init, so Init must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sony
{
	public class IAM : MonoBehaviour {

		public static IAMState InAppMessageStatus;

		private static IAM instance;
		private SwrveComponent swrveComp;
		private static System.Action<bool> onInAppMessageDismissed  = null;

		public void Init() {
			if (instance != null) { return; }
			instance = this;
		}

		public static void Request(string trigger, Dictionary<string, string> payload = null, System.Action<bool> onDismissed = null) {
			// A new request replaces any pending callback, so the earlier one is not called.
			onInAppMessageDismissed = onDismissed;
			InAppMessageStatus = IAMState.CHECKING;
			SonyLog.Log(instance, "Firing IAM Trigger: " + trigger);
			SwrveComponent.Instance.SDK.NamedEvent(trigger, payload);
			instance.StartCoroutine(instance.Timeout());
		}

		IEnumerator Timeout() {
			yield return null; yield return null; yield return null; yield return null;
			if (InAppMessageStatus != IAMState.DISPLAYED) { Dismiss(); }
		}

		public static void Dismiss() {
			instance.StartCoroutine(instance.DismissCR());
		}

		IEnumerator DismissCR() {
			yield return null;
			if (onInAppMessageDismissed != null) {
				onInAppMessageDismissed(InAppMessageStatus == IAMState.DISPLAYED);
				onInAppMessageDismissed = null;
			}
			InAppMessageStatus = IAMState.IDLE;
		}

	}
}
