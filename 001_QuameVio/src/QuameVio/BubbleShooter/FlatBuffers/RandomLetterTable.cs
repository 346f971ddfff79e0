/*
 * Wraps a FlatBuffers table whose only field is a vector of RandomLetter tables. To build one,
 * create each RandomLetter, pack their offsets with CreateRandomLetterListVector, then pass the
 * result to CreateRandomLetterTable. When the vector is absent, reads give a length of 0 and a
 * null element.
 */
namespace QuameVio.BubbleShooter.FlatBuffers
{

using global::System;
using global::FlatBuffers;

public struct RandomLetterTable : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public RandomLetterTable __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each element is a 4-byte relative offset, so element j sits at the vector start plus j*4 (j =
  /// 2 is 8 bytes in), and __indirect follows it to the child table. Callers keep j below
  /// RandomLetterListLength.
  /// </summary>
  public RandomLetter? RandomLetterList(int j) { int o = __p.__offset(4); return o != 0 ? (RandomLetter?)(new RandomLetter()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RandomLetterListLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<RandomLetterTable> CreateRandomLetterTable(FlatBufferBuilder builder,
      VectorOffset randomLetterListOffset = default(VectorOffset)) {
    builder.StartObject(1);
    RandomLetterTable.AddRandomLetterList(builder, randomLetterListOffset);
    return RandomLetterTable.EndRandomLetterTable(builder);
  }

  public static void AddRandomLetterList(FlatBufferBuilder builder, VectorOffset randomLetterListOffset) { builder.AddOffset(0, randomLetterListOffset.Value, 0); }
  /// <summary>
  /// Offsets are pushed last to first because the builder writes back to front, so data[0] ends up
  /// first in the finished vector.
  /// </summary>
  public static VectorOffset CreateRandomLetterListVector(FlatBufferBuilder builder, Offset<RandomLetter>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static Offset<RandomLetterTable> EndRandomLetterTable(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<RandomLetterTable>(o);
  }
};

};  // namespace QuameVio.BubbleShooter.FlatBuffers
