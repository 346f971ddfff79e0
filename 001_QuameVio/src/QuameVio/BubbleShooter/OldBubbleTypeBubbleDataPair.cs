/*
 * Legacy bubble entry whose data is a JSON string. ConvertToNew maps a list of them, in order, to
 * BubbleTypeBubbleDataPair, copying the type number and parsing each string into a
 * string-to-object dictionary with FullInspector's Json.NET serializer.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    [Obsolete("Use BubbleTypeBubbleDataPair instead. -K")]
    [Serializable]
    public class OldBubbleTypeBubbleDataPair
    {
        public Int32 bubbleType;
        public String bubbleData;

        public static List<BubbleTypeBubbleDataPair> ConvertToNew(List<OldBubbleTypeBubbleDataPair> oldFormat)
        {
            var newFormat = new List<BubbleTypeBubbleDataPair>();

            // A null list throws here, so callers pass an empty list when there are no bubbles.
            foreach (var oldBubble in oldFormat)
            {
                var newBubble = new BubbleTypeBubbleDataPair();
                newBubble.bubbleType = oldBubble.bubbleType;
                newBubble.bubbleData = FullInspector.SerializationHelpers
                    .DeserializeFromContent<Dictionary<string, object>, FullInspector.JsonNetSerializer>(oldBubble.bubbleData);
                newFormat.Add(newBubble);
            }

            return newFormat;
        }
    }
}
