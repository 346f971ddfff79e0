/*
 * Converts game levels to and from the FlatBuffers binary layout. Loading takes bytes from a
 * TextAsset, a Resources asset or a file the DownloadManager reports, wraps them in a ByteBuffer,
 * reads the Flat.LevelData root and copies it field by field into a new ZallaVan.LevelData. Each
 * field is copied inside its own try block, so a bad field is logged and left at its default while
 * the rest still load. Saving walks the other way. Every string, vector and nested table is built
 * first, then the LevelData table is opened and only their offsets are added, because a
 * FlatBufferBuilder cannot build a nested object while a table is open. Save itself writes nothing
 * and only logs.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;
using System.IO;
using QuameVio.ZallaVan;
using Flat = QuameVio.BubbleShooter.FlatBuffers;
using WheelLevelData = QuameVio.ZallaVan.LevelData;

/// <summary>
/// Reads and writes levels in the FlatBuffers binary layout. Reading turns a Flat.LevelData root
/// into a ZallaVan.LevelData, and writing does the reverse through a FlatBufferBuilder.
/// </summary>
public class FlatBuffersLoader : ILevelLoader
{
    public FlatBuffersLoader() { }

    /// <summary>
    /// Null assets are rejected here. Otherwise the asset's raw bytes go to the byte[] overload,
    /// which does all the parsing.
    /// </summary>
    public bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
    {
        if (levelTextAsset == null)
        {
            LogIt.Error(this, "Cannot TryLoad a null levelTextAsset.");
            wheelLevel = null;
            return false;
        }

        return TryLoad(levelTextAsset.bytes, out wheelLevel);
    }

    /// <summary>
    /// Returns false both when no asset exists and when its bytes fail to convert, and sets
    /// levelData to null in both cases.
    /// </summary>
    public bool TryLoadFromResources(string filename, out ILevelData levelData)
    {
        // GetFileNameWithoutExtension drops folders as well as the extension, because
        // Resources.Load paths carry no extension. For example "Levels/level7.bytes" becomes
        // "level7", which is loaded from "LevelData/level7".
        filename = Path.GetFileNameWithoutExtension(filename);
        var resourcesPath = ResourcesPath + filename;
        TextAsset archivedLevelJson = Resources.Load<TextAsset>(resourcesPath);
        if (archivedLevelJson == null)
        {
            LogIt.Warn(this, "Unable to find a TextAsset at resourcesPath " + resourcesPath);
            levelData = null;
            return false;
        }

        // The converted level is made of new objects and strings, so unloading the asset
        // afterwards on either branch leaves the result intact.
        if (TryLoad(archivedLevelJson, out levelData))
        {
            Resources.UnloadAsset(archivedLevelJson);
            return true;
        }

        Resources.UnloadAsset(archivedLevelJson);

        levelData = null;
        return false;
    }

    /// <summary>
    /// Success means only that LoadFromDownloadManager returned a non-null level. Missing files and
    /// failed parses both give false.
    /// </summary>
    public bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
    {
        levelData = LoadFromDownloadManager(filename);
        return levelData != null;
    }

    /// <summary>
    /// The buffer reads the given array in place, starting at offset zero.
    /// </summary>
    public bool TryLoad(byte[] bytes, out ILevelData wheelLevel)
    {
        ByteBuffer buf = new ByteBuffer(bytes);
        // An empty array is rejected before GetRootAsLevelData, which would otherwise read a root
        // offset from no data.
        if (buf.Length <= 0)
        {
            LogIt.Error(this, "buf has Length " + buf.Length);
            wheelLevel = null;
            return false;
        }
        else
        {
            // GetRootAsLevelData only reads the root offset. Fields are read lazily as
            // TryConvertFlatToWheel touches them.
            Flat.LevelData level = Flat.LevelData.GetRootAsLevelData(buf);
            return TryConvertFlatToWheel(level, out wheelLevel);
        }
    }

    public string DataPath
    {
        get { return "/ZallaVan/DynamicAssets/Resources/LevelData/"; }
    }

    public string ResourcesPath
    {
        get { return "LevelData/"; }
    }

    /// <summary>
    /// CorrectFileExtension appends this suffix, and it is what download-manager file names end
    /// with.
    /// </summary>
    public string FileExtension
    {
        get { return ".bytes"; }
    }

    /// <summary>
    /// Copies each Flat field into a fresh ZallaVan.LevelData. Each step has its own catch, so one
    /// failed step only logs, and the result is still handed out with that field at whatever the
    /// new object holds. Overall success depends on the bubbles list alone.
    /// </summary>
    private static bool TryConvertFlatToWheel(Flat.LevelData level, out ILevelData wheelLevel)
    {
        try
        {
            WheelLevelData newLevel = new WheelLevelData();
            // The out parameter is set before any field is read, so the callers get the partly
            // filled object even when later steps fail.
            wheelLevel = newLevel;
            try
            {
                if (String.IsNullOrEmpty(level.GameMode))
                {
                    LogIt.Error("FlatBuffersLoader", "level is missing a GameMode");
                }
                else
                {
                    WheelLevelData converted = wheelLevel as WheelLevelData;
                    if (converted == null)
                    {
                        LogIt.Error("FlatBuffersLoader", "ILevelData was unexpectedly not a ZallaVan.LevelData");
                    }
                    else
                    {
                        // Enum.Parse matches the stored string against GameMode member names and
                        // is case-sensitive. An unknown name throws, which is logged at the catch
                        // below, and GameMode keeps its default.
                        converted.GameMode = (GameMode)Enum.Parse(typeof(GameMode), level.GameMode);
                    }
                }
            }
            catch (Exception e)
            {
                LogIt.Error("FlatBuffersLoader", "TryConvertFlatToWheel received " + e + ": " + e);
            }

            try
            {
                wheelLevel.rowCount = level.RowCount;
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "rowCount exception");
            }

            try
            {
                // This conversion returns an empty list rather than null when the level has no
                // bubbles, so a bubble-less level still counts as loaded.
                wheelLevel.bubbles = ConvertFlatBubbleDataToDictionary(level);
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "bubbleDataException");
            }

            try
            {
                wheelLevel.colorWeights = ConvertColorWeights(level);
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "colorWeights exception");
            }

            try
            {
                wheelLevel.colorRandomizers = ConvertColorRandomizers(level);
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "colorRandomEx exception");

            }

            try
            {
                wheelLevel.startingBubbles = ConvertStartingBubbles(level);
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "startingBubblesEx exception");

            }

            try
            {
                wheelLevel.starScore1 = level.StarScore1;
                wheelLevel.starScore2 = level.StarScore2;
                wheelLevel.starScore3 = level.StarScore3;
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "starEx exception");
            }

            try
            {
                WheelLevelData converted = wheelLevel as WheelLevelData;
                if (converted == null)
                {
                    LogIt.Error("FlatBuffersLoader", "Unexpected something other than ZallaVan.LevelData.");
                }
                else
                {
                    converted.RandomLetterBubbles = ConvertRandomLetterBubbles(level);
                }
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "randLetEx exception");
            }

            try
            {
                // If the level has no WheelData table, .Value throws on the empty nullable. The
                // catch then leaves all four gameBoard settings as the new object had them.
                newLevel.levelSettings.gameBoard.cluePrompt = level.WheelData.Value.CluePrompt;
                newLevel.levelSettings.gameBoard.answer = level.WheelData.Value.Answer;
                newLevel.levelSettings.gameBoard.superDrainRate = level.WheelData.Value.SuperDrainRate;
                newLevel.levelSettings.gameBoard.superFillRate = level.WheelData.Value.SuperFillRate;
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "levelSettings exception");
            }

            try
            {
                wheelLevel.BubbleCount = level.BubbleCount;
            }
            catch (Exception)
            {
                LogIt.Error("FlatBuffersLoader", "countEx");
            }

            // Returns false only when bubbles is still null here, that is, when the bubble
            // conversion threw. Failures in the other fields do not affect the result.
            return wheelLevel.bubbles != null;
        }
        catch (ArgumentOutOfRangeException)
        {
            LogIt.Error("FlatBuffersLoader", "Unable to parse FlatBuffers data. Different file format perhaps?");
            wheelLevel = null;
            return false;
        }
    }

    /// <summary>
    /// Builds one RandomLetterData per stored RandomLetterTable, and its LetterList holds that
    /// table's letters in stored order. A missing WheelData table throws at the first line, and
    /// TryConvertFlatToWheel catches it.
    /// </summary>
    private static RandomLetterData[] ConvertRandomLetterBubbles(Flat.LevelData level)
    {
        RandomLetterData[] converted = new RandomLetterData[level.WheelData.Value.RandomLetterBubblesLength];
        for (int i = 0; i < level.WheelData.Value.RandomLetterBubblesLength; i++)
        {
            List<RandomLetterInfo> toConvert = new List<RandomLetterInfo>();
            var randomLetterBubbles = level.WheelData.Value.RandomLetterBubbles(i);
            for (int j = 0; j < randomLetterBubbles.Value.RandomLetterListLength; j++)
            {
                Flat.RandomLetter? rl = randomLetterBubbles.Value.RandomLetterList(j);
                RandomLetterInfo wheelLetter = new RandomLetterInfo();
                wheelLetter.IsCorrectLetter = rl.Value.IsCorrectLetter;
                wheelLetter.LetterBubbleId = rl.Value.LetterBubbleId;
                wheelLetter.LetterValueString = rl.Value.LetterValue;
                toConvert.Add(wheelLetter);
            }
            converted[i].LetterList = toConvert;
        }
        return converted;
    }

    /// <summary>
    /// Each stored short is cast straight to BubbleColorMask, with no check that its bits name
    /// known colors. An empty vector gives an empty list.
    /// </summary>
    private static ObservedList<BubbleColorMask> ConvertStartingBubbles(Flat.LevelData level)
    {
        ObservedList<BubbleColorMask> converted = new ObservedList<BubbleColorMask>();
        for (int i = 0; i < level.StartingBubblesLength; i++)
        {
            short flatColorMask = level.StartingBubbles(i);
            BubbleColorMask zallavanColorMask = (BubbleColorMask)flatColorMask;
            converted.Add(zallavanColorMask);
        }
        return converted;
    }

    /// <summary>
    /// The result array always has the stored length, even if some entries are missing.
    /// </summary>
    private static ColorRandomizer[] ConvertColorRandomizers(Flat.LevelData level)
    {
        ColorRandomizer[] converted = new ColorRandomizer[level.ColorRandomizersLength];
        for (int i = 0; i < level.ColorRandomizersLength; i++)
        {
            var temp2 = level.ColorRandomizers(i);
            // A missing entry is logged and skipped, so its slot keeps the default value of
            // ColorRandomizer.
            if (!temp2.HasValue)
            {
                LogIt.Error("FlatBufferslOader", "missing color randomizer");
                continue;
            }
            Flat.ColorRandomizer converting = temp2.Value;

            // The weights are passed in the order blue, red, green, yellow, purple, teal. This is
            // the same order CreateColorRandomizers writes them in, so the two must change
            // together.
            converted[i] = new ColorRandomizer((RandomType)converting.RandomType, (RandomMethod)converting.RandomMethod, converting.BlueRandomWeight, converting.RedRandomWeight, converting.GreenRandomWeight, converting.YellowRandomWeight, converting.PurpleRandomWeight, converting.TealRandomWeight);
        }
        return converted;
    }

    /// <summary>
    /// Works like ConvertColorRandomizers. The array has the stored length, and missing entries
    /// leave default slots.
    /// </summary>
    private static ColorWeightPair[] ConvertColorWeights(Flat.LevelData level)
    {
        ColorWeightPair[] converted = new ColorWeightPair[level.ColorWeightsLength];
        for (int i = 0; i < level.ColorWeightsLength; i++)
        {
            Flat.ColorWeight? toConvert = level.ColorWeights(i);
            if (!toConvert.HasValue)
            {
                LogIt.Error("FlatBuffersLoader", "missing toConvert");
                continue;
            }
            // The stored short color is cast to BubbleColorMask unchanged.
            converted[i] = new ColorWeightPair(((BubbleColorMask)toConvert.Value.Color), toConvert.Value.Weight);
        }
        return converted;
    }

    /// <summary>
    /// A null list still produces an empty vector, so the reader sees a length of zero rather than
    /// an absent field.
    /// </summary>
    private VectorOffset CreateBubbleDataVector(List<BubbleTypeBubbleDataPair> wheelLevelBubbles, FlatBufferBuilder builder)
    {
        if (wheelLevelBubbles == null)
        {
            Flat.LevelData.StartBubblesVector(builder, 0);
            return builder.EndVector();
        }

        List<Offset<Flat.BubbleData>> convertedList = new List<Offset<Flat.BubbleData>>();
        // Because the walk runs from last to first, convertedList[0] holds the offset of the last
        // input bubble. Skipped bubbles simply leave gaps out of the list.
        for (int i = wheelLevelBubbles.Count - 1; i >= 0; i--)
        {
            BubbleTypeBubbleDataPair pair = wheelLevelBubbles[i];
            short bubbleType;
            try
            {
                // The checked cast throws OverflowException for values outside the short range.
                // For example, a bubbleType of 40000 is logged and that bubble is left out instead
                // of wrapping to a different type.
                bubbleType = checked((short)pair.bubbleType);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Received checkEx " + e + ": " + e.Message);
                continue;
            }
            // The cast requires bubbleData to be a Dictionary<string, object>. Any other type
            // throws InvalidCastException out of TryToBytes, because nothing on that path catches
            // it.
            Offset<Flat.BubbleData> bubbleOffset = ConvertSingleBubbleData((Dictionary<string, object>)pair.bubbleData, bubbleType, builder);
            convertedList.Add(bubbleOffset);
        }
        return Flat.LevelData.CreateBubblesVector(builder, convertedList.ToArray());
    }

    /// <summary>
    /// Writes one BubbleData table from the key names that ConvertFlatBubbleDataToDictionary
    /// produces, so a key renamed there must be renamed here too. Only scalars are added between
    /// Start and End, because the builder cannot create strings or vectors while this table is
    /// open.
    /// </summary>
    private Offset<Flat.BubbleData> ConvertSingleBubbleData(Dictionary<string, object> bubDataBubbleData, short bubbleType, FlatBufferBuilder builder)
    {
        Flat.BubbleData.StartBubbleData(builder);
        Flat.BubbleData.AddBubbleType(builder, bubbleType);
        foreach (KeyValuePair<string, object> entry in bubDataBubbleData)
        {
            switch (entry.Key)
            {
                case "col":
                    Flat.BubbleData.AddCol(builder, ReadShort(entry.Value, null));
                    break;
                case "row":
                    Flat.BubbleData.AddRow(builder, ReadShort(entry.Value, null));
                    break;
                case "colorMask":
                    Flat.BubbleData.AddColorMask(builder, ReadShort(entry.Value, typeof(BubbleColorMask)));
                    break;
                case "isRandomizable":
                    // Bool keys are unboxed directly, so the value must be a boxed bool. A boxed
                    // number here throws InvalidCastException.
                    Flat.BubbleData.AddIsRandomizable(builder, (bool)entry.Value);
                    break;
                case "randomType":
                    Flat.BubbleData.AddRandomType(builder, ReadShort(entry.Value, typeof(RandomType)));
                    break;
                case "isRandomComplement":
                    Flat.BubbleData.AddIsRandomComplement(builder, (bool)entry.Value);
                    break;
                case "randomComplementMethod":
                    Flat.BubbleData.AddRandomComplimentMethod(builder, ReadShort(entry.Value, typeof(RandomComplementMethod)));
                    break;
                case "zallavan_Letter":
                    Flat.BubbleData.AddZallavanLetter(builder, ReadShort(entry.Value, null));
                    break;
                case "zallavan_wrongLetter":
                    Flat.BubbleData.AddZallavanWrongLetter(builder, (bool)entry.Value);
                    break;
                case "zallavan_randomletterindex":
                    Flat.BubbleData.AddZallavanRandomLetterIndex(builder, ReadShort(entry.Value, null));
                    break;
                case "amount":
                    // Unlike the other numeric keys, amount is unboxed straight to short and skips
                    // ReadShort. It therefore needs a boxed short, which is what the reader
                    // stores, and a boxed int or long here throws InvalidCastException.
                    Flat.BubbleData.AddAmount(builder, (short)entry.Value);
                    break;
                case "isOn":
                    Flat.BubbleData.AddIsOn(builder, (bool)entry.Value);
                    break;
                case "direction":
                    Flat.BubbleData.AddDirection(builder, ReadShort(entry.Value, typeof(MovingSteelBubble.Direction)));
                    break;
                case "state":
                    Flat.BubbleData.AddState(builder, ReadShort(entry.Value, null));
                    break;
                case "layer":
                    Flat.BubbleData.AddLayer(builder, ReadShort(entry.Value, null));
                    break;
                case "LivesLeft":
                    Flat.BubbleData.AddLives(builder, ReadShort(entry.Value, null));
                    break;
                // The firework flag shares the Direction field, stored as 1 for true and 0 for
                // false. When a dictionary holds both "direction" and this key, "direction" is
                // written and this key is skipped.
                case "zallavan_fireworkDirection":
                    bool fireworkDirection = (bool)entry.Value;
                    if (!bubDataBubbleData.ContainsKey("direction"))
                    {
                        Flat.BubbleData.AddDirection(builder, fireworkDirection ? (short)1 : (short)0);
                    }
                    break;
                // An unknown key is only logged. The table is still finished with the fields that
                // were recognised.
                default:
                    LogIt.Error(this, "Unknown bubble data key " + entry.Key + " which has value " + entry.Value);
                    break;
            }
        }
        return Flat.BubbleData.EndBubbleData(builder);
    }

    /// <summary>
    /// Reads an int, a long or, when enumType is given, a value of that enum as a short.
    /// Anything else is logged and read as 0.
    /// </summary>
    private short ReadShort(object value, Type enumType)
    {
        if (value is int)
        {
            // Both integer branches narrow without a check. An int of 70000, for example, becomes
            // 4464, because the bits above 16 are dropped.
            return (short)(int)value;
        }
        if (value is long)
        {
            return (short)(long)value;
        }
        // Only an enum of the requested type passes this test. Any other enum, or a boxed short,
        // falls through to the log and returns 0.
        if (enumType != null && enumType.IsInstanceOfType(value))
        {
            return (short)Convert.ToInt32(value);
        }
        LogIt.Error(this, "Unexpected type " + value.GetType());
        return 0;
    }

    /// <summary>
    /// Makes one BubbleTypeBubbleDataPair per stored bubble. Its dictionary holds every known key,
    /// including keys at their default values.
    /// </summary>
    private static List<BubbleTypeBubbleDataPair> ConvertFlatBubbleDataToDictionary(Flat.LevelData level)
    {
        List<BubbleTypeBubbleDataPair> converted = new List<BubbleTypeBubbleDataPair>();
        // Zero bubbles gives an empty list, never null, which TryConvertFlatToWheel treats as
        // success.
        if (level.BubblesLength <= 0)
        {
            return converted;
        }

        for (int i = 0; i < level.BubblesLength; i++)
        {
            Flat.BubbleData? bub = level.Bubbles(i);
            if (!bub.HasValue)
            {
                LogIt.Error("FlatBuffersLoader", "Got a null bub");
                continue;
            }

            Flat.BubbleData flatBubble = bub.Value;
            BubbleTypeBubbleDataPair pair = new BubbleTypeBubbleDataPair();
            pair.bubbleType = flatBubble.BubbleType;
            Dictionary<string, object> bubbleData = new Dictionary<string, object>();
            // Numbers are boxed as long so ReadShort's long branch can read them back when the
            // level is saved.
            bubbleData["col"] = (long)flatBubble.Col;
            bubbleData["row"] = (long)flatBubble.Row;
            bubbleData["colorMask"] = (long)flatBubble.ColorMask;
            bubbleData["isRandomizable"] = flatBubble.IsRandomizable;
            bubbleData["randomType"] = (long)flatBubble.RandomType;
            bubbleData["isRandomComplement"] = flatBubble.IsRandomComplement;
            bubbleData["randomComplementMethod"] = (long)flatBubble.RandomComplimentMethod;
            bubbleData["zallavan_Letter"] = (long)flatBubble.ZallavanLetter;
            bubbleData["zallavan_wrongLetter"] = flatBubble.ZallavanWrongLetter;
            bubbleData["zallavan_randomletterindex"] = (long)flatBubble.ZallavanRandomLetterIndex;
            // Amount is stored in the type the Flat accessor returns, without widening to long.
            // This matches the direct (short) unboxing in ConvertSingleBubbleData.
            bubbleData["amount"] = flatBubble.Amount;
            bubbleData["state"] = (long)flatBubble.State;
            bubbleData["isOn"] = flatBubble.IsOn;
            bubbleData["direction"] = (long)flatBubble.Direction;
            bubbleData["layer"] = (long)flatBubble.Layer;
            bubbleData["LivesLeft"] = (long)flatBubble.Lives;
            // Derived from Direction, so any non-zero direction reads as true. For example,
            // Direction 2 gives true. On save, the "direction" key wins and 2 is written back.
            bubbleData["zallavan_fireworkDirection"] = flatBubble.Direction != 0;
            pair.bubbleData = bubbleData;
            converted.Add(pair);
        }
        return converted;
    }

    private static Offset<Flat.WheelLevelData> CreateWheelLevelData(WheelLevelData level, FlatBufferBuilder builder)
    {
        // A level that is not a ZallaVan.LevelData still gets an empty WheelLevelData table. That keeps
        // AddWheelData valid, and its fields read back as defaults.
        if (level == null)
        {
            Flat.WheelLevelData.StartWheelLevelData(builder);
            return Flat.WheelLevelData.EndWheelLevelData(builder);
        }

        // Both strings are created before CreateWheelLevelData, because that call builds the whole
        // table at once and only takes their offsets.
        var cluePrompt = builder.CreateString(level.levelSettings.gameBoard.cluePrompt);
        var answer = builder.CreateString(level.levelSettings.gameBoard.answer);
        var superFill = level.levelSettings.gameBoard.superFillRate;
        var superDrain = level.levelSettings.gameBoard.superDrainRate;
        var randomLetters = CreateRandomLetterBubbles(level, builder);

        return Flat.WheelLevelData.CreateWheelLevelData(builder, cluePrompt, answer, superFill, superDrain, randomLetters);
    }

    /// <summary>
    /// Builds one RandomLetterTable per RandomLetterData, each holding a vector of RandomLetter
    /// tables, and returns the vector of those tables.
    /// </summary>
    private static VectorOffset CreateRandomLetterBubbles(WheelLevelData level, FlatBufferBuilder builder)
    {
        if (level.RandomLetterBubbles == null)
        {
            // This replaces a null array on the level object itself, so the caller's level holds
            // an empty array after saving.
            level.RandomLetterBubbles = new RandomLetterData[0];
        }
        Offset<Flat.RandomLetterTable>[] convertedList = new Offset<Flat.RandomLetterTable>[level.RandomLetterBubbles.Length];
        for (int i = 0; i < level.RandomLetterBubbles.Length; i++)
        {
            RandomLetterData toConvert = level.RandomLetterBubbles[i];
            Offset<Flat.RandomLetter>[] randomLetters = new Offset<Flat.RandomLetter>[toConvert.LetterList.Count];
            // The loop runs from last to first, but it fills randomLetters[j], so the array keeps
            // the LetterList order. Only the order of the tables in the buffer changes.
            for (int j = toConvert.LetterList.Count - 1; j >= 0; j--)
            {
                RandomLetterInfo rl = toConvert.LetterList[j];
                if (String.IsNullOrEmpty(rl.LetterValueString))
                {
                    LogIt.Error("FlatbuffersLoader", "Found a missing LetterValueString");
                }
                // An empty letter is logged but still written. Its string must exist before
                // CreateRandomLetter, which refers to it by offset.
                StringOffset stringOffset = builder.CreateString(rl.LetterValueString);
                randomLetters[j] = Flat.RandomLetter.CreateRandomLetter(builder, rl.LetterBubbleId, rl.IsCorrectLetter, stringOffset);
            }

            // The inner letter vector is finished before the table that points at it is created.
            VectorOffset rlVector = Flat.RandomLetterTable.CreateRandomLetterListVector(builder, randomLetters);

            Offset<Flat.RandomLetterTable> test2 = Flat.RandomLetterTable.CreateRandomLetterTable(builder, rlVector);
            convertedList[i] = test2;
        }

        return Flat.WheelLevelData.CreateRandomLetterBubblesVector(builder, convertedList);
    }

    /// <summary>
    /// Builds a mask holding only the flags, among Blue, Purple, Red, Orange, Yellow and Green, for
    /// which IsColor reports true on the input. Any other bit in the input is dropped.
    /// </summary>
    private static BubbleColorMask ConvertBubbleColorMask(BubbleColorMask bubbleColorMask)
    {
        BubbleColorMask converted = new BubbleColorMask();
        if (bubbleColorMask.IsColor(BubbleColorMask.Blue))
        {
            converted = converted | BubbleColorMask.Blue;
        }
        if (bubbleColorMask.IsColor(BubbleColorMask.Purple))
        {
            converted |= BubbleColorMask.Purple;
        }
        if (bubbleColorMask.IsColor(BubbleColorMask.Red))
        {
            converted |= BubbleColorMask.Red;
        }
        if (bubbleColorMask.IsColor(BubbleColorMask.Orange))
        {
            converted |= BubbleColorMask.Orange;
        }
        if (bubbleColorMask.IsColor(BubbleColorMask.Yellow))
        {
            converted |= BubbleColorMask.Yellow;
        }
        if (bubbleColorMask.IsColor(BubbleColorMask.Green))
        {
            converted |= BubbleColorMask.Green;
        }
        return converted;
    }

    /// <summary>
    /// Writes no file in any case. A null level logs an extra error, and then the unsupported
    /// message is always logged.
    /// </summary>
    public void Save(string filenameWithoutExtension, ILevelData levelData)
    {
        if (levelData == null)
        {
            LogIt.Error(this, "levelData for " + filenameWithoutExtension + " is null");
        }
        LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
    }

    /// <summary>
    /// Normalises the name to end in ".bytes", asks the DownloadManager for its local path, and
    /// parses that file.
    /// </summary>
    public ILevelData LoadFromDownloadManager(string filenameWithoutExtension)
    {
        string filename = CorrectFileExtension(filenameWithoutExtension);
        var dMgr = DownloadManager.Instance;
        string localPath = dMgr.GetLocalPath(filename);
        // An empty path means the DownloadManager reports no local copy. That is treated as "not
        // available" rather than as an error.
        if (String.IsNullOrEmpty(localPath))
        {
            return null;
        }
        else
        {
            // File read errors are not caught here, so they propagate to the caller. Only a failed
            // parse is logged and returned as null.
            byte[] bucketAsBytes = File.ReadAllBytes(localPath);
            ILevelData levelData = null;
            if (!TryLoad(bucketAsBytes, out levelData))
            {
                LogIt.Error(this, "Unable to LoadFromContentManager(" + filenameWithoutExtension + ")");
                return null;
            }
            return levelData;
        }
    }

    /// <summary>
    /// Examples: "level7.txt" becomes "level7.bytes", "level7" becomes "level7.bytes", and
    /// "level7.bytes" is unchanged. "level7.json" keeps its extension and becomes
    /// "level7.json.bytes".
    /// </summary>
    private string CorrectFileExtension(string filenameToBeCorrected)
    {
        //Fix erroneous inputs
        if (String.IsNullOrEmpty(filenameToBeCorrected))
        {
            LogIt.Error(this, "Cannot fix a missing filename.");
            return null;
        }

        string temp = filenameToBeCorrected;
        // The ".*" test matches that literal two-character suffix. It is not a wildcard.
        if (temp.EndsWith(".txt") || temp.EndsWith(".*"))
        {
            temp = Path.GetFileNameWithoutExtension(filenameToBeCorrected);
        }

        // This check stops an already correct name from getting a second ".bytes".
        if (!temp.EndsWith(FileExtension))
        {
            temp += FileExtension;
        }
        return temp;

    }

    /// <summary>
    /// If the file exists in project, the level is returned, else null.
    /// </summary>
    public ILevelData LoadFromResources(string filenameWithoutExtension)
    {
        ILevelData levelData;
        if (TryLoadFromResources(filenameWithoutExtension, out levelData))
        {
            return levelData;
        }
        return null;
    }

    /// <summary>
    /// Serialises a level into a finished FlatBuffers byte array. Any ILevelData is accepted, but
    /// the wheel table and game mode only carry data for a ZallaVan.LevelData.
    /// </summary>
    public bool TryToBytes(ILevelData wheelLevel, out byte[] bytes)
    {
        if (wheelLevel == null)
        {
            LogIt.Error(this, "null wheelLevel");
            bytes = null;
            return false;
        }

        // 1024 is only the starting capacity. The builder grows its buffer as more is written.
        FlatBufferBuilder builder = new FlatBufferBuilder(1024);
        // The 'as' cast gives null for other level types, and CreateWheelLevelData then writes an
        // empty table.
        Offset<Flat.WheelLevelData> wheelLevelOffset = CreateWheelLevelData(wheelLevel as WheelLevelData, builder);

        // The game mode is written only for ZallaVan.LevelData. When it is absent, the loader logs
        // "missing a GameMode" on read.
        Nullable<StringOffset> offsetForGameMode = new Nullable<StringOffset>();
        if (wheelLevel is WheelLevelData)
        {
            string gameModeString = ((WheelLevelData)wheelLevel).gameMode.ToString();
            offsetForGameMode = builder.CreateString(gameModeString);
        }
        else
        {
            LogIt.Error(this, "Unexpected not a ZallaVan.LevelData.");
        }

        StringOffset version = builder.CreateString(wheelLevel.version);
        // Narrowed without a check. A rowCount of 40000, for example, would be stored as -25536.
        short rowCount = (short)wheelLevel.rowCount;
        VectorOffset bubbles = CreateBubbleDataVector(wheelLevel.bubbles, builder);
        VectorOffset colorWeights = CreateColorWeightsVector(wheelLevel, builder);
        VectorOffset startingBubbles = CreateStartingBubblesVector(wheelLevel, builder);
        VectorOffset randomizers = CreateColorRandomizers(wheelLevel, builder);

        // Every offset added below was created above, before this Start call. Creating a string or
        // vector after it would fail, because the table is still open.
        Flat.LevelData.StartLevelData(builder);
        Flat.LevelData.AddWheelData(builder, wheelLevelOffset);
        if (offsetForGameMode.HasValue)
        {
            Flat.LevelData.AddGameMode(builder, offsetForGameMode.Value);
        }
        Flat.LevelData.AddVersion(builder, version);
        Flat.LevelData.AddRowCount(builder, rowCount);
        Flat.LevelData.AddBubbles(builder, bubbles);
        Flat.LevelData.AddBubbleCount(builder, wheelLevel.bubbleCount);
        Flat.LevelData.AddColorWeights(builder, colorWeights);
        Flat.LevelData.AddStartingBubbles(builder, startingBubbles);
        Flat.LevelData.AddColorRandomizers(builder, randomizers);
        Flat.LevelData.AddStarScore1(builder, wheelLevel.starScore1);
        Flat.LevelData.AddStarScore2(builder, wheelLevel.starScore2);
        Flat.LevelData.AddStarScore3(builder, wheelLevel.starScore3);
        Offset<Flat.LevelData> levelData = Flat.LevelData.EndLevelData(builder);
        // Finish writes the root offset that GetRootAsLevelData reads when the level is loaded.
        builder.Finish(levelData.Value);

        // SizedByteArray returns only the used part of the builder's buffer, not the whole
        // 1024-byte or larger backing array.
        bytes = builder.SizedByteArray();
        if (bytes == null || bytes.Length <= 0)
        {
            LogIt.Error(this, "bytes has Length: " + ((bytes == null) ? "null" : bytes.Length.ToString()));
            bytes = null;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Writes the randomizers as inline structs inside the vector. An empty or null array still
    /// writes an empty vector.
    /// </summary>
    private VectorOffset CreateColorRandomizers(ILevelData wheelLevel, FlatBufferBuilder builder)
    {
        if (wheelLevel == null || wheelLevel.colorRandomizers == null || wheelLevel.colorRandomizers.Length <= 0)
        {
            Flat.LevelData.StartColorRandomizersVector(builder, 0);
            return builder.EndVector();
        }
        Flat.LevelData.StartColorRandomizersVector(builder, wheelLevel.colorRandomizers.Length);
        // The builder writes from the back of the buffer, so adding from last to first leaves
        // element 0 equal to colorRandomizers[0].
        for (int i = wheelLevel.colorRandomizers.Length - 1; i >= 0; i--)
        {
            ColorRandomizer toCreate = wheelLevel.colorRandomizers[i];
            // The argument order must match ConvertColorRandomizers on the read side, where the
            // colors run blue, red, green, yellow, purple, teal.
            Flat.ColorRandomizer.CreateColorRandomizer(builder, (short)toCreate.randomType, (short)toCreate.randomMethod, toCreate.blueRandomWeight, toCreate.redRandomWeight, toCreate.greenRandomWeight, toCreate.yellowRandomWeight, toCreate.purpleRandomWeight, toCreate.tealRandomWeight);
        }
        return builder.EndVector();
    }

    /// <summary>
    /// An empty or null list writes a vector of length zero rather than leaving the field absent.
    /// </summary>
    private VectorOffset CreateStartingBubblesVector(ILevelData wheelLevel, FlatBufferBuilder builder)
    {
        if (wheelLevel == null || wheelLevel.startingBubbles == null || wheelLevel.startingBubbles.Count <= 0)
        {
            Flat.LevelData.StartStartingBubblesVector(builder, 0);
            return builder.EndVector();
        }
        Flat.LevelData.StartStartingBubblesVector(builder, wheelLevel.startingBubbles.Count);
        // Adding in reverse leaves the stored order equal to the list order, because the builder
        // prepends.
        for (int i = wheelLevel.startingBubbles.Count - 1; i >= 0; i--)
        {
            BubbleColorMask colorMask = wheelLevel.startingBubbles[i];
            // Each mask is stored as a short. ConvertStartingBubbles casts it back unchanged.
            builder.AddShort((short)colorMask);
        }
        return builder.EndVector();
    }

    /// <summary>
    /// Works like CreateStartingBubblesVector, but each element is an inline ColorWeight struct
    /// holding a color and a weight.
    /// </summary>
    private VectorOffset CreateColorWeightsVector(ILevelData wheelLevel, FlatBufferBuilder builder)
    {
        if (wheelLevel == null || wheelLevel.colorWeights == null || wheelLevel.colorWeights.Length <= 0)
        {
            Flat.LevelData.StartColorWeightsVector(builder, 0);
            return builder.EndVector();
        }
        Flat.LevelData.StartColorWeightsVector(builder, wheelLevel.colorWeights.Length);
        // The reverse walk keeps colorWeights[0] as stored element 0, matching the forward read in
        // ConvertColorWeights.
        for (int i = wheelLevel.colorWeights.Length - 1; i >= 0; i--)
        {
            ColorWeightPair toCreate = wheelLevel.colorWeights[i];
            Flat.ColorWeight.CreateColorWeight(builder, (short)toCreate.color, toCreate.weight);
        }
        return builder.EndVector();
    }
}
