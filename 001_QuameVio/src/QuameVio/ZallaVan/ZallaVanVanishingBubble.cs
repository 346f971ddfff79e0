/*
 * A colored bubble that flips between on (layer 0) and off (layer 1) at each turn end, unless it
 * is dropped, scheduled to pop or popped. A layer change moves the bubble's board cell to the new
 * layer. At turn start the collider is enabled only when on, the art's Animator gets IsOn, and the
 * transition sound plays. A live bubble that lands on the same column and row is popped.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class ZallaVanVanishingBubble : ColoredBubble, 
		IHandleTurnStart, IHandleTurnEnd, IHandleBubbleLanded
	{

		public const int onLayer = 0;
		public const int offLayer = 1;

		override public bool isLayer { get { return true; } }

		override public int layer
		{
			get { return base.layer; }
			protected set 
			{
				int lastLayer = base.layer;
				base.layer = value;

				// The cell moves only when this bubble occupies the old layer's cell. Example:
				// switching off removes it from (col,row,0) and sets it at (col,row,1).
				if(lastLayer != base.layer && board != null && (ZallaVanVanishingBubble)board.GetCell(col, row, lastLayer) == this)
				{
					board.RemoveCell(col, row, lastLayer);
					board.SetCell(col, row, this, base.layer);
				}
			}
		}

		public bool isOn
		{
			get { return m_isOn; }
			// Assigning layer goes through the override above, so the board cell follows the
			// on/off state.
			set { m_isOn = value; layer = m_isOn ? onLayer : offLayer;
				if(bubbleArt)
				{
					Animator animator = bubbleArt.GetComponentInChildren<Animator>();
					if (animator)
					{
						animator.SetBool ("IsOn", m_isOn);
					}
				}
			}
		}

		[SerializeField]
		private AudioClip transitionSFX;

		private bool m_isOn = true;
		
		public virtual void OnTurnEnd()
		{
			if(isDropped || isScheduledToPop || isPopped)
				return;

            isOn = !isOn;
		}
		
		public virtual void OnTurnStart()
		{
			// The collider changes only here, so between turn end and the next turn start it still
			// matches the previous state.
			collider2d.enabled = isOn;
			if (bubbleArt)
			{
				Animator animator = bubbleArt.GetComponentInChildren<Animator>();
				if (animator)
				{
					animator.SetBool ("IsOn", m_isOn);
					
					if(transitionSFX)
					{
						// The sound plays at every turn start that has an animator and a clip,
						// whether or not the state changed.
						AudioManager.instance.PlaySoundEffect(transitionSFX);
					}

				}
			}
		}
		
		public virtual void OnBubbleLanded(IBubble bubble)
		{
			if(isDropped || isScheduledToPop || isPopped)
				return;

			if(bubble.isDropped || bubble.isScheduledToPop || bubble.isPopped)
				return;

			if(bubble.col == col && bubble.row == row)
			{
				bubble.Pop();
			}

		}
		
		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> dict = base.KeyAndPropertyNameMapping();
			// Both keys map to VanishingBubble property names; Dictionary.Add throws if the base
			// mapping already holds either key.
			dict.Add("isOn", PropertyHelper<BubbleShooter.VanishingBubble>.GetProperty(x => x.isOn).Name);
			dict.Add("layer", PropertyHelper<BubbleShooter.VanishingBubble>.GetProperty(x => x.layer).Name);
			return dict;
		}

		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt(artPrefab, artPlacement);

			// Resyncs after the art is replaced, so the new Animator shows the current state.
			if (bubbleArt)
			{
				Animator animator = bubbleArt.GetComponentInChildren<Animator>();
				if (animator)
				{
					animator.SetBool ("IsOn", m_isOn);
				}
			}
		}

	}
}
