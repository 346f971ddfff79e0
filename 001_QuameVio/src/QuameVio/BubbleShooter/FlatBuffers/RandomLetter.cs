/*
 * Reads and builds one FlatBuffers table with three fields: an int id, a bool flag and a string.
 * Each getter looks up its field's slot through the vtable with __offset and falls back to 0,
 * false or null when the field was never written. The string must be created on the builder before
 * CreateRandomLetter, because a table cannot be built while another object is open.
 */
namespace QuameVio.BubbleShooter.FlatBuffers
{

using global::System;
using global::FlatBuffers;

public struct RandomLetter : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public RandomLetter __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public int LetterBubbleId { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool IsCorrectLetter { get { int o = __p.__offset(6); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }
  public string LetterValue { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  public static Offset<RandomLetter> CreateRandomLetter(FlatBufferBuilder builder,
      int letterBubbleId = 0,
      bool isCorrectLetter = false,
      StringOffset letterValueOffset = default(StringOffset)) {
    // Readers find fields by slot number, not by the order of the Add calls: slots 0, 1 and 2 map
    // to the vtable offsets 4, 6 and 8 that the getters ask for.
    builder.StartObject(3);
    RandomLetter.AddLetterValue(builder, letterValueOffset);
    RandomLetter.AddLetterBubbleId(builder, letterBubbleId);
    RandomLetter.AddIsCorrectLetter(builder, isCorrectLetter);
    return RandomLetter.EndRandomLetter(builder);
  }

  /// <summary>
  /// A value equal to the default 0 is not stored unless the builder forces defaults, and reading
  /// it back still gives 0.
  /// </summary>
  public static void AddLetterBubbleId(FlatBufferBuilder builder, int letterBubbleId) { builder.AddInt(0, letterBubbleId, 0); }
  public static void AddIsCorrectLetter(FlatBufferBuilder builder, bool isCorrectLetter) { builder.AddBool(1, isCorrectLetter, false); }
  public static void AddLetterValue(FlatBufferBuilder builder, StringOffset letterValueOffset) { builder.AddOffset(2, letterValueOffset.Value, 0); }
  public static Offset<RandomLetter> EndRandomLetter(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<RandomLetter>(o);
  }
};

};  // namespace QuameVio.BubbleShooter.FlatBuffers
