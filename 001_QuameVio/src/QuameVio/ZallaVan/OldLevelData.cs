/*
 * Legacy level model used when JSON states version 0.0.2. It mirrors LevelData but holds bubble
 * data as JSON strings and star scores as plain fields without events. ConvertToNewLevelData
 * builds a current LevelData from it.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class OldLevelData
    {
        public int rowCount { get; set; }
        public List<OldBubbleTypeBubbleDataPair> bubbles { get; set; }

        public ColorRandomizer[] colorRandomizers { get; set; }
        
        public GameMode gameMode;
        public LevelSettings levelSettings;
        
        public Int32 starScore1 = 0;
        public Int32 starScore2 = 0;
        public Int32 starScore3 = 0;
        
        public RandomLetterData[] randomLetterBubbles { get; set; }

        public OldLevelData()
        {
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
        }
        /// <summary>
        /// Trace: the LevelData constructor first makes and subscribes to its own LevelSettings.
        /// The initializer then installs this object's levelSettings, shared rather than copied.
        /// The bubbleCount assignment moves the relay onto it while writing the value it already
        /// holds, so no change event fires. The colorRandomizers and randomLetterBubbles arrays are
        /// shared the same way.
        /// </summary>
        public LevelData ConvertToNewLevelData(){
            return new LevelData()
            {
                gameMode= gameMode,
                levelSettings= levelSettings,
                rowCount = rowCount,
                bubbles =  OldBubbleTypeBubbleDataPair.ConvertToNew(bubbles),
                colorRandomizers= colorRandomizers,
                bubbleCount = levelSettings.bubbleCount,
                starScore1 = starScore1,
                starScore2 = starScore2,
                starScore3 = starScore3,
                randomLetterBubbles = randomLetterBubbles
            };
        }
    }
}
