/*
 * Holds one level's editable settings, all built by the constructor: a colour-weight entry for
 * each distinct BubbleColorMask value, three starting-bubble slots set to None, and a board object
 * plus three wheel segment-weight objects. The bubble count lives in a 16-bit field and is
 * announced through BubbleCountChangedEvent only when a set actually changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;

[Serializable]
public class LevelSettings
{
    private Int16 m_bubbleCount = 0;

    public ObservedList<BubbleColorMask> startingBubbles;
    public List<ColorWeightPair> colorWeights;

    public LevelData.GameBoardSettings gameBoard;
    public LevelData.WheelSettingsStart wheelSettingsStart;
    public LevelData.WheelSettingsIAP wheelSettingsIAP;
    public LevelData.WheelSettingsBoosters wheelSettingsBoosters;


    public LevelSettings()
    {
        colorWeights = new List<ColorWeightPair>();
        // Distinct drops repeated values, so enum members that share a number yield a single
        // ColorWeightPair.
        foreach (BubbleColorMask bubblecolors in Enum.GetValues(typeof(BubbleColorMask)).Cast<BubbleColorMask>().Distinct())
        {
            ColorWeightPair colorWeight = new ColorWeightPair(bubblecolors);
            colorWeights.Add(colorWeight);
        }

        startingBubbles = new ObservedList<BubbleColorMask>();
        for (Int32 i = 0; i < 3; ++i)
        {
            startingBubbles.Add(BubbleColorMask.None);
        }

        gameBoard = new LevelData.GameBoardSettings();
        wheelSettingsStart = new LevelData.WheelSettingsStart();
        wheelSettingsIAP = new LevelData.WheelSettingsIAP();
        wheelSettingsBoosters = new LevelData.WheelSettingsBoosters();

    }
    public event Action<Int32> BubbleCountChangedEvent;

    public Int16 bubbleCount
    {
        get
        {
            return m_bubbleCount;
        }
        set
        {
            // Because old and new values are compared, writing the current count again, as
            // ConvertToNewLevelData does, raises no event.
            Int32 originalValue = m_bubbleCount;
            m_bubbleCount = value;
            if (originalValue != m_bubbleCount)
            {
                if (null != BubbleCountChangedEvent)
                    BubbleCountChangedEvent((Int32)m_bubbleCount);
            }
        }
    }
}
