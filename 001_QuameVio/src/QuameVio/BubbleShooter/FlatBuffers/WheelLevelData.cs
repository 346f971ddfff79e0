/*
 * Reads and builds the FlatBuffers table for one wheel level: a clue string, an answer string, two
 * float rates and a vector of RandomLetterTable children. Building goes bottom-up. First come the
 * strings and child tables, then the vector of the children's offsets. Then either
 * CreateWheelLevelData runs in one call, or StartWheelLevelData, the Add calls and
 * EndWheelLevelData run in turn. Nothing else may be started on the builder between Start and End.
 * The getters return null, 0 or a null child for fields that were not written.
 */
namespace QuameVio.BubbleShooter.FlatBuffers
{

using global::System;
using global::FlatBuffers;

public struct WheelLevelData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public WheelLevelData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Vtable offset 4 is slot 0 and each later slot is 2 bytes further on, so Answer at 6 is slot 1
  /// and the vector at 12 is slot 4.
  /// </summary>
  public string CluePrompt { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Answer { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public float SuperFillRate { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
  public float SuperDrainRate { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
  /// <summary>
  /// The return type is nullable, so a missing vector gives null; j must stay below
  /// RandomLetterBubblesLength.
  /// </summary>
  public RandomLetterTable? RandomLetterBubbles(int j) { int o = __p.__offset(12); return o != 0 ? (RandomLetterTable?)(new RandomLetterTable()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RandomLetterBubblesLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<WheelLevelData> CreateWheelLevelData(FlatBufferBuilder builder,
      StringOffset cluePromptOffset = default(StringOffset),
      StringOffset answerOffset = default(StringOffset),
      float superFillRate = 0.0f,
      float superDrainRate = 0.0f,
      VectorOffset randomLetterBubblesOffset = default(VectorOffset)) {
    // The count 5 covers slots 0 to 4. The Adds run in reverse slot order, which changes only the
    // layout, because readers find each field by its slot.
    builder.StartObject(5);
    WheelLevelData.AddRandomLetterBubbles(builder, randomLetterBubblesOffset);
    WheelLevelData.AddSuperDrainRate(builder, superDrainRate);
    WheelLevelData.AddSuperFillRate(builder, superFillRate);
    WheelLevelData.AddAnswer(builder, answerOffset);
    WheelLevelData.AddCluePrompt(builder, cluePromptOffset);
    return WheelLevelData.EndWheelLevelData(builder);
  }

  /// <summary>
  /// For building field by field: call this first, then any of the Add methods, then
  /// EndWheelLevelData. Fields left out read back as their defaults.
  /// </summary>
  public static void StartWheelLevelData(FlatBufferBuilder builder) { builder.StartObject(5); }
  public static void AddCluePrompt(FlatBufferBuilder builder, StringOffset cluePromptOffset) { builder.AddOffset(0, cluePromptOffset.Value, 0); }
  public static void AddAnswer(FlatBufferBuilder builder, StringOffset answerOffset) { builder.AddOffset(1, answerOffset.Value, 0); }
  /// <summary>
  /// A rate of 0.0f equals the default and is not stored unless the builder forces defaults;
  /// reading it still gives 0.
  /// </summary>
  public static void AddSuperFillRate(FlatBufferBuilder builder, float superFillRate) { builder.AddFloat(2, superFillRate, 0.0f); }
  public static void AddSuperDrainRate(FlatBufferBuilder builder, float superDrainRate) { builder.AddFloat(3, superDrainRate, 0.0f); }
  public static void AddRandomLetterBubbles(FlatBufferBuilder builder, VectorOffset randomLetterBubblesOffset) { builder.AddOffset(4, randomLetterBubblesOffset.Value, 0); }
  /// <summary>
  /// As with the letter vector, offsets go in last to first so that data[0] comes first when read.
  /// </summary>
  public static VectorOffset CreateRandomLetterBubblesVector(FlatBufferBuilder builder, Offset<RandomLetterTable>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static Offset<WheelLevelData> EndWheelLevelData(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<WheelLevelData>(o);
  }
};

};  // namespace QuameVio.BubbleShooter.FlatBuffers
