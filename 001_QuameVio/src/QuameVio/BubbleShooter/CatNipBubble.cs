/*
 * Pops the bubbles in hexagonal rings around this bubble when it activates, scheduling each ring
 * later than the one inside it, and then pops itself. Activation comes from Activate directly or
 * from a touch reported through OnBubbleTouchBeforeActivation, which does nothing while this
 * bubble is not poppable. Setting radius or spawning redraws the art from the single art prefab.
 */
namespace QuameVio.BubbleShooter
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class CatNipBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
	{
		#region Attribute

		[SerializeField]
		private int m_radius;

		[SerializeField]
		private GameObject artPrefab1;

		public bool popUnpoppableBubble = true;

		#endregion Attribute

		#region Property

		public int radius
		{
			get { return m_radius; }
			set { m_radius = value; SetArt(); }
		}

		#endregion Property

		#region Public Methods

		public override void Activate()
		{
			// Keys run from 0 to radius - 1, but ring 0 is never filled because the walk below
			// starts at ring 1.
			Dictionary<int, HashSet<IBubble>> map = new Dictionary<int, HashSet<IBubble>>();
			for (int i = 0; i < radius; i++) {
				map.Add(i, new HashSet<IBubble>());
			}

			VectorHex[] vectors = new VectorHex[]
			{
				VectorHex.UpLeft, VectorHex.Left, VectorHex.DownLeft,
				VectorHex.DownRight, VectorHex.Right, VectorHex.UpRight
			};
			for (int i = 1; i < radius; i++) {
				// Starts i steps to the right, then takes i steps along each of the six
				// directions, so ring i visits 6*i cells; ring 2 visits 12.
				VectorHex v1 = this.Position + i * VectorHex.Right;
				VectorHex v2 = v1;
				foreach (var v in vectors) {
					for (int j = 0; j < i; j++) {
						v2 += v;
						IBubble bubble = (IBubble)board.GetCell(v2.col, v2.row, 0);
						// Unpoppable bubbles are skipped only when popUnpoppableBubble is false.
						if (bubble == null || bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped || (!bubble.isPoppable && !popUnpoppableBubble))
						{
							continue;
						}
						map[i].Add(bubble);
					}
				}
			}

			float delay = 0.25f;
			foreach (var entry in map)
			{
				int radius = entry.Key;
				var list = entry.Value;
				foreach (var e in list)
				{
					// Ring 1 pops at 0.35 s and ring 2 at 0.45 s.
					e.SchedulePop(delay + (radius * 0.1f));
				}
			}

			this.SchedulePop(0f);
			base.Activate();
		}

		public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
		{
			if (!isPoppable) {
				return;
			}

			Activate();
		}

		#endregion Public Methods

		#region Abstracts

		public override void OnSpawn()
		{
			base.OnSpawn();
			SetArt();
		}

		#endregion

		#region Private Methods

		private void SetArt()
		{
			SetArt(artPrefab1, artPlacement);
		}

		#endregion Private Methods
	}
}
