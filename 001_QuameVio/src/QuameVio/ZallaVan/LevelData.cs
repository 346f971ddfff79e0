/*
 * Level model for the 0.0.3 format: rows, bubble entries, fifteen colour randomizers, game mode,
 * star thresholds and letter bubbles. Bubble count, starting bubbles and colour weights are
 * forwarded to an owned LevelSettings. LevelSettings raises the bubble-count event, and this
 * object relays it through its own BubbleCountChangedEvent. SyncBubbleCountRelay keeps that
 * subscription on whichever LevelSettings the public field holds when the count is next used. Star
 * scores raise their own events on change, and nested serializable classes carry board text, fill
 * rates and three wheel segment-weight arrays.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class LevelData : ILevelData, ILevelDataEvents
    {
        /// <summary>
        /// FlatLevelData folder and its Resources-relative form; the second is the first's suffix
        /// after Resources/.
        /// </summary>
        public const string directoryPath = "/ZallaVan/DynamicAssets/Resources/FlatLevelData/";
        public const string resourcesLoadPath = "FlatLevelData/";

        #region version
        public const string s_version = "0.0.3";
        #endregion

        #region properties

        /// <summary>
        /// Read-only and returning the constant, so every instance reports 0.0.3 whatever data it
        /// was loaded from, including converted 0.0.2 levels.
        /// </summary>
        public string version
        {
            get
            {
                return s_version;
            }
        }

        public int rowCount { get; set; }
        public List<BubbleTypeBubbleDataPair> bubbles { get; set; }

        public ColorRandomizer[] colorRandomizers { get; set; }

        public GameMode gameMode;

        /// <summary>
        /// Uses the same storage as the public gameMode field; both names read and write one value.
        /// </summary>
        public GameMode GameMode
        {
            get { return gameMode; }
            set { gameMode = value; }
        }

        public LevelSettings levelSettings;

        /// <summary>
        /// BubbleCount and bubbleCount behave the same way. Each syncs the relay first, so a
        /// replaced levelSettings is subscribed before its count is read or written.
        /// </summary>
        public short BubbleCount
        {
            get { SyncBubbleCountRelay(); return levelSettings.bubbleCount; }
            set { SyncBubbleCountRelay(); levelSettings.bubbleCount = value; }
        }

        public short bubbleCount
        {
            get { SyncBubbleCountRelay(); return levelSettings.bubbleCount; }
            set { SyncBubbleCountRelay(); levelSettings.bubbleCount = value; }
        }

        /// <summary>
        /// Returns the settings' own list, not a copy, so edits made through it change
        /// levelSettings.
        /// </summary>
        public ObservedList<BubbleColorMask> startingBubbles
        {
            get { return levelSettings.startingBubbles; }
            set { levelSettings.startingBubbles = value; }
        }

        public ColorWeightPair[] colorWeights
        {
            // The getter builds a new array on each call, so replacing a slot in it leaves the
            // settings unchanged; the setter copies the array into a new list and throws on null.
            get { return levelSettings.colorWeights.ToArray(); }
            set { levelSettings.colorWeights = new List<ColorWeightPair>(value); }
        }

        /// <summary>
        /// The LevelSettings instance currently subscribed to, compared by reference with
        /// levelSettings to detect replacement.
        /// </summary>
        private LevelSettings m_relaySettings;

        private void SyncBubbleCountRelay()
        {
            // Trace: with m_relaySettings at S1 and levelSettings replaced by S2, the handler is
            // removed from S1 and added to S2. A second call sees the two equal and does nothing,
            // so the handler is never added twice.
            if (m_relaySettings == levelSettings) return;
            if (null != m_relaySettings) m_relaySettings.BubbleCountChangedEvent -= OnBubbleCountChanged;
            m_relaySettings = levelSettings;
            if (null != m_relaySettings) m_relaySettings.BubbleCountChangedEvent += OnBubbleCountChanged;
        }

        private void OnBubbleCountChanged(Int32 obj)
        {
            if(null != BubbleCountChangedEvent)
            {
                BubbleCountChangedEvent(obj);
            }
        }

        #region starScores

        int m_starScore1 = 0;
        /// <summary>
        /// Setting the same value raises nothing. For example, setting 0, then 100, then 100 raises
        /// StarScore1ChangedEvent once, with 100; starScore2 and starScore3 follow the same rule.
        /// </summary>
        public int starScore1
        {
            get
            {
                return m_starScore1;
            }
            set
            {
                int originalValue = m_starScore1;
                m_starScore1 = value;
                if (originalValue != m_starScore1)
                {
                    if (null != StarScore1ChangedEvent)
                        StarScore1ChangedEvent(m_starScore1);
                }
            }
        }

        int m_starScore2 = 0;
        public int starScore2
        {
            get
            {
                return m_starScore2;
            }
            set
            {
                int originalValue = m_starScore2;
                m_starScore2 = value;
                if (originalValue != m_starScore2)
                {
                    if (null != StarScore2ChangedEvent)
                        StarScore2ChangedEvent(m_starScore2);
                }
            }
        }

        int m_starScore3 = 0;
        public int starScore3
        {
            get
            {
                return m_starScore3;
            }
            set
            {
                int originalValue = m_starScore3;
                m_starScore3 = value;
                if (originalValue != m_starScore3)
                {
                    if (null != StarScore3ChangedEvent)
                        StarScore3ChangedEvent(m_starScore3);
                }
            }
        }

        #endregion

        #region ILevelDataEvents impelementation

        /// <summary>
        /// Each event is null until a handler subscribes, which is why every raise checks for null
        /// first.
        /// </summary>
        public event Action<Int32> BubbleCountChangedEvent;
        public event Action<Int32> StarScore1ChangedEvent;
        public event Action<Int32> StarScore2ChangedEvent;
        public event Action<Int32> StarScore3ChangedEvent;

        #endregion

        /// <summary>
        /// Wraps randomLetterBubbles; both names share that auto-property's storage.
        /// </summary>
        public RandomLetterData[] RandomLetterBubbles
        {
            get
            {
                return randomLetterBubbles;
            }
            set
            {
                randomLetterBubbles = value;
            }
        }


        #endregion properties

        public RandomLetterData[] randomLetterBubbles { get; set; }


        #region constructor

        public LevelData( )
        {
            // These defaults match OldLevelData's constructor: regular mode, fresh settings and
            // one randomizer per RandomType A to O.
            gameMode = GameMode.regular;
            levelSettings = new LevelSettings();
            this.colorRandomizers = new ColorRandomizer[]
            {
                new ColorRandomizer(RandomType.A),
                new ColorRandomizer(RandomType.B),
                new ColorRandomizer(RandomType.C),
                new ColorRandomizer(RandomType.D),
                new ColorRandomizer(RandomType.E),
                new ColorRandomizer(RandomType.F),
                new ColorRandomizer(RandomType.G),
                new ColorRandomizer(RandomType.H),
                new ColorRandomizer(RandomType.I),
                new ColorRandomizer(RandomType.J),
                new ColorRandomizer(RandomType.K),
                new ColorRandomizer(RandomType.L),
                new ColorRandomizer(RandomType.M),
                new ColorRandomizer(RandomType.N),
                new ColorRandomizer(RandomType.O),
            };
            // The subscription is made on the settings object held at this point. If levelSettings
            // is later replaced, as ConvertToNewLevelData's initializer does, the subscription moves
            // to the new object the next time BubbleCount or bubbleCount is used.
            SyncBubbleCountRelay();
        }

        ~LevelData()
        {
            //unregister for BubbleCountChangedEvent
            levelSettings.BubbleCountChangedEvent -= OnBubbleCountChanged;
        }
        #endregion



        #region additional gamemode fields
        [Serializable]
        public class GameBoardSettings
        {
            public string cluePrompt = "Programmer's Salutation";
            public string answer = "Hello World";

            /// <summary>
            /// How fast the superchannel fills able to get to full by the end of the round (25% means across all 6 bubbles)
            /// </summary>
            public float superFillRate = 0.25f;
            /// <summary>
            /// When to get the super refill every round, 20% means every 5 bubbles
            /// </summary>
            public float superDrainRate = 0.2f;
        }

        [Serializable]
        public class WheelSettingsStart
        {
            public float[] segmentWeights;

            public WheelSettingsStart()
            {
                // Each wheel settings class starts with 24 segment weights of 1.0, giving every
                // segment the same weight.
                segmentWeights = new float[24];
                for (int i = 0; i < segmentWeights.Length; ++i)
                {
                    segmentWeights[i] = 1.0f;
                }
            }
        }

        [Serializable]
        public class WheelSettingsIAP
        {
            public float[] segmentWeights;

            public WheelSettingsIAP()
            {
                segmentWeights = new float[24];
                for (int i = 0; i < segmentWeights.Length; ++i)
                {
                    segmentWeights[i] = 1.0f;
                }
            }
        }

        [Serializable]
        public class WheelSettingsBoosters
        {
            public float[] segmentWeights;

            public WheelSettingsBoosters()
            {
                segmentWeights = new float[24];
                for (int i = 0; i < segmentWeights.Length; ++i)
                {
                    segmentWeights[i] = 1.0f;
                }
            }
        }
        #endregion
    }
}
