/*
 * A booster that inserts a bubble of its serialized bubbleType into the shooter's queue and points
 * the aim line at it. Unless the animation is skipped, it then plays a raise-and-settle animation.
 * Input is disabled during activation and turned back on either at once or when the animation
 * ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class BubbleBooster : BaseBooster
	{
		[SerializeField]
		private int m_bubbleType;
		public int bubbleType
		{
			get
			{
				return m_bubbleType;
			}
		}
		
		public override void Activate(bool skipAnimation = false)
		{
			bubbleShooter.bubbleShooter.inputEnabled = false;
			ReplaceBubbleInQueue();

			if (!skipAnimation)
			{
				StartCoroutine(AnimationSequence());
			}
			else
			{
				bubbleShooter.bubbleShooter.inputEnabled = true;
			}
		}

		protected virtual void ReplaceBubbleInQueue()
		{
			bubbleShooter.bubbleShooter.bubbleQueue.InsertBubbleInQueue(bubbleType);
			(bubbleShooter.bubbleShooter.bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleType); //GROSS

			//Quick hack to adjust the number on the launcher
			bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount += 1;
			bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount -= 1;
		}

		protected virtual IEnumerator AnimationSequence()
		{
			// Each renderer's sorting layer is saved and switched to Foreground so the raised
			// bubble draws on top. The saved layers are restored afterwards.
			Transform bubble = bubbleShooter.bubbleShooter.bubbleQueue.activeBubble.gameObject.transform;
			
			Dictionary<Renderer, string> oldLayers = new Dictionary<Renderer, string>();
			Renderer[] renderers = bubble.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				oldLayers.Add(renderer, renderer.sortingLayerName);
				renderer.sortingLayerName = "Foreground";
			}
			
			Vector3 originalPosition = bubble.localPosition;
			float raiseBy = 5.0f;
			float duration = 1.0f;
			float elapsedTime = 0.0f;
	
			bubble.localPosition += Vector3.up * raiseBy;
			
			while (elapsedTime < duration)
			{
				elapsedTime += Time.deltaTime;
				// Each frame closes a fraction of the gap equal to deltaTime*5. At 60 fps that is
				// about 0.083 per frame, which leaves about 0.03 of the 5-unit offset after one
				// second; the snap below removes that remainder.
				bubble.localPosition = Vector3.Lerp(bubble.localPosition, originalPosition, Time.deltaTime * 5.0f);
				yield return null;
			}
			
			bubble.localPosition = originalPosition;
			foreach (KeyValuePair<Renderer, string> entry in oldLayers)
			{
				// Renderers destroyed during the animation are skipped.
				if (entry.Key != null)
				{
					entry.Key.sortingLayerName = entry.Value;
				}
			}
			
			
			bubbleShooter.bubbleShooter.inputEnabled = true;
		}
	}
}
