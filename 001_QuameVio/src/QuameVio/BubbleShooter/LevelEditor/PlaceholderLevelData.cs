/*
 * Holds one level's shooter settings for the editor. The constructor fills in defaults: six
 * weighted colours, three empty starting bubbles and one randomizer per RandomType value. The
 * bubble count and the three star scores sit behind setters that pass the new value to their
 * listeners. The list and array properties are plain auto-properties, so replacing them notifies
 * no one.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Plain level data of the generic level editor: the shooter settings and nothing game specific.
	/// Each setter raises its change event only when the value changes.
	/// </summary>
	public class PlaceholderLevelData : ILevelData
	{
		private short m_bubbleCount;
		private int m_starScore1;
		private int m_starScore2;
		private int m_starScore3;

		/// <summary>
		/// Handlers get the short bubble count widened to Int32.
		/// </summary>
		public event Action<Int32> BubbleCountChangedEvent;
		public event Action<Int32> StarScore1ChangedEvent;
		public event Action<Int32> StarScore2ChangedEvent;
		public event Action<Int32> StarScore3ChangedEvent;

		public PlaceholderLevelData()
		{
			bubbles = new List<BubbleTypeBubbleDataPair>();

			List<ColorWeightPair> weights = new List<ColorWeightPair>();
			// Each of the six colours gets a ColorWeightPair built from the colour alone, so each
			// weight starts at whatever that constructor sets.
			foreach (BubbleColorMask color in new BubbleColorMask[] { BubbleColorMask.Red, BubbleColorMask.Yellow, BubbleColorMask.Green, BubbleColorMask.Purple, BubbleColorMask.Teal, BubbleColorMask.Blue })
			{
				weights.Add(new ColorWeightPair(color));
			}
			colorWeights = weights.ToArray();

			startingBubbles = new ObservedList<BubbleColorMask>();
			// The three starting slots are all None at first; a later write through the
			// ObservedList indexer raises its Changed event for that slot.
			for (int i = 0; i < 3; i++)
			{
				startingBubbles.Add(BubbleColorMask.None);
			}

			// Creates one randomizer per RandomType value, in the order Enum.GetValues returns, so
			// colorRandomizers[i] belongs to types[i].
			RandomType[] types = (RandomType[])Enum.GetValues(typeof(RandomType));
			colorRandomizers = new ColorRandomizer[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				colorRandomizers[i] = new ColorRandomizer(types[i]);
			}
		}

		public string version
		{
			get { return "0.0.1"; }
		}

		public int rowCount { get; set; }
		public List<BubbleTypeBubbleDataPair> bubbles { get; set; }
		public ColorRandomizer[] colorRandomizers { get; set; }
		public ObservedList<BubbleColorMask> startingBubbles { get; set; }
		public ColorWeightPair[] colorWeights { get; set; }

		public short bubbleCount
		{
			get { return m_bubbleCount; }
			set
			{
				short oldValue = m_bubbleCount;
				m_bubbleCount = value;
				if (oldValue != m_bubbleCount && BubbleCountChangedEvent != null)
				{
					BubbleCountChangedEvent(m_bubbleCount);
				}
			}
		}

		/// <summary>
		/// Alias of bubbleCount: both read and write the same field and raise the same event.
		/// </summary>
		public short BubbleCount
		{
			get { return bubbleCount; }
			set { bubbleCount = value; }
		}

		public int starScore1
		{
			get { return m_starScore1; }
			set { SetScore(ref m_starScore1, value, StarScore1ChangedEvent); }
		}

		public int starScore2
		{
			get { return m_starScore2; }
			set { SetScore(ref m_starScore2, value, StarScore2ChangedEvent); }
		}

		public int starScore3
		{
			get { return m_starScore3; }
			set { SetScore(ref m_starScore3, value, StarScore3ChangedEvent); }
		}

		/// <summary>
		/// The field is passed by ref, so the write lands in the caller's backing field. It is
		/// assigned before the event fires, so a handler that reads the property sees the new
		/// value. Setting 100 twice raises the event once.
		/// </summary>
		private static void SetScore(ref int field, int value, Action<Int32> changedEvent)
		{
			int oldValue = field;
			field = value;
			if (oldValue != field && changedEvent != null)
			{
				changedEvent(field);
			}
		}
	}
}
