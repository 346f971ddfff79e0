/*
 * Reads and writes a level as a FlatBuffers table: the struct wraps a position in a ByteBuffer,
 * and each property looks up its field's slot in the vtable, returning null or 0 when the field is
 * absent. Writing goes through the static helpers between StartLevelData and EndLevelData.
 * Strings, vectors and nested tables must be built before StartLevelData, because the builder
 * cannot start one object inside another. Slots are numbered 0 to 11 when building and are read at
 * vtable offsets of 4 plus 2 times the slot.
 */
namespace QuameVio.BubbleShooter.FlatBuffers
{

using global::System;
using global::FlatBuffers;

public struct LevelData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static LevelData GetRootAsLevelData(ByteBuffer _bb) { return GetRootAsLevelData(_bb, new LevelData()); }
  /// <summary>
  /// The buffer begins with a 4-byte offset to the root table, and adding the buffer's Position
  /// gives the table's absolute position. For example, Position 0 and a stored offset of 12 put the
  /// table at byte 12.
  /// </summary>
  public static LevelData GetRootAsLevelData(ByteBuffer _bb, LevelData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public LevelData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Field offset 4 is slot 0; __offset returns 0 when the vtable lacks the field, and that yields
  /// null here.
  /// </summary>
  public string Version { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public short RowCount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  /// <summary>
  /// Each 4-byte element is an offset that __indirect follows to a BubbleData table. j is not
  /// range-checked, so callers keep it below BubblesLength.
  /// </summary>
  public BubbleData? Bubbles(int j) { int o = __p.__offset(8); return o != 0 ? (BubbleData?)(new BubbleData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int BubblesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public short BubbleCount { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  /// <summary>
  /// Elements are inline 8-byte structs, so element j sits at the vector start plus j * 8 with no
  /// indirection; for example, j = 2 starts 16 bytes in.
  /// </summary>
  public ColorWeight? ColorWeights(int j) { int o = __p.__offset(12); return o != 0 ? (ColorWeight?)(new ColorWeight()).__assign(__p.__vector(o) + j * 8, __p.bb) : null; }
  public int ColorWeightsLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Shorts take 2 bytes, so element j is read at the vector start plus j * 2. A missing vector
  /// reads as 0.
  /// </summary>
  public short StartingBubbles(int j) { int o = __p.__offset(14); return o != 0 ? __p.bb.GetShort(__p.__vector(o) + j * 2) : (short)0; }
  public int StartingBubblesLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// The 28-byte stride has to match the 28 passed to StartColorRandomizersVector.
  /// </summary>
  public ColorRandomizer? ColorRandomizers(int j) { int o = __p.__offset(16); return o != 0 ? (ColorRandomizer?)(new ColorRandomizer()).__assign(__p.__vector(o) + j * 28, __p.bb) : null; }
  public int ColorRandomizersLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
  public int StarScore1 { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StarScore2 { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StarScore3 { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public string GameMode { get { int o = __p.__offset(24); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// The field stores an offset to a nested table, so __indirect is needed to reach it.
  /// </summary>
  public WheelLevelData? WheelData { get { int o = __p.__offset(26); return o != 0 ? (WheelLevelData?)(new WheelLevelData()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// 12 is the number of field slots, 0 through 11, that the Add methods below use.
  /// </summary>
  public static void StartLevelData(FlatBufferBuilder builder) { builder.StartObject(12); }
  /// <summary>
  /// The last argument is the field's default: a value equal to it may be left out of the buffer,
  /// and the readers then return their own default.
  /// </summary>
  public static void AddVersion(FlatBufferBuilder builder, StringOffset versionOffset) { builder.AddOffset(0, versionOffset.Value, 0); }
  public static void AddRowCount(FlatBufferBuilder builder, short rowCount) { builder.AddShort(1, rowCount, 0); }
  public static void AddBubbles(FlatBufferBuilder builder, VectorOffset bubblesOffset) { builder.AddOffset(2, bubblesOffset.Value, 0); }
  /// <summary>
  /// Elements are added from last to first because the builder fills its buffer from the back, so
  /// the finished vector reads in array order.
  /// </summary>
  public static VectorOffset CreateBubblesVector(FlatBufferBuilder builder, Offset<BubbleData>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// With this form the caller adds each element in reverse order itself and then calls EndVector.
  /// </summary>
  public static void StartBubblesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddBubbleCount(FlatBufferBuilder builder, short bubbleCount) { builder.AddShort(3, bubbleCount, 0); }
  public static void AddColorWeights(FlatBufferBuilder builder, VectorOffset colorWeightsOffset) { builder.AddOffset(4, colorWeightsOffset.Value, 0); }
  /// <summary>
  /// Struct vectors have no Create helper: after this call the caller writes each 8-byte struct in
  /// reverse, then ends the vector.
  /// </summary>
  public static void StartColorWeightsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  public static void AddStartingBubbles(FlatBufferBuilder builder, VectorOffset startingBubblesOffset) { builder.AddOffset(5, startingBubblesOffset.Value, 0); }
  public static VectorOffset CreateStartingBubblesVector(FlatBufferBuilder builder, short[] data) { builder.StartVector(2, data.Length, 2); for (int i = data.Length - 1; i >= 0; i--) builder.AddShort(data[i]); return builder.EndVector(); }
  public static void StartStartingBubblesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(2, numElems, 2); }
  public static void AddColorRandomizers(FlatBufferBuilder builder, VectorOffset colorRandomizersOffset) { builder.AddOffset(6, colorRandomizersOffset.Value, 0); }
  public static void StartColorRandomizersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(28, numElems, 4); }
  public static void AddStarScore1(FlatBufferBuilder builder, int starScore1) { builder.AddInt(7, starScore1, 0); }
  public static void AddStarScore2(FlatBufferBuilder builder, int starScore2) { builder.AddInt(8, starScore2, 0); }
  public static void AddStarScore3(FlatBufferBuilder builder, int starScore3) { builder.AddInt(9, starScore3, 0); }
  public static void AddGameMode(FlatBufferBuilder builder, StringOffset gameModeOffset) { builder.AddOffset(10, gameModeOffset.Value, 0); }
  public static void AddWheelData(FlatBufferBuilder builder, Offset<WheelLevelData> wheelDataOffset) { builder.AddOffset(11, wheelDataOffset.Value, 0); }
  /// <summary>
  /// EndObject writes the vtable for the fields added since StartLevelData and returns the table's
  /// offset for a parent table or for finishing the buffer.
  /// </summary>
  public static Offset<LevelData> EndLevelData(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<LevelData>(o);
  }
};

};  // namespace QuameVio.BubbleShooter.FlatBuffers
