namespace QuameVio.BubbleShooter.FlatBuffers
{
 
using global::System;
using global::FlatBuffers;

public struct BossCounterAttack : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static BossCounterAttack GetRootAsBossCounterAttack(ByteBuffer _bb) { return GetRootAsBossCounterAttack(_bb, new BossCounterAttack()); }
  public static BossCounterAttack GetRootAsBossCounterAttack(ByteBuffer _bb, BossCounterAttack obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public BossCounterAttack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public static void StartBossCounterAttack(FlatBufferBuilder builder) { builder.StartObject(0); }
  public static Offset<BossCounterAttack> EndBossCounterAttack(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BossCounterAttack>(o);
  }
};

public struct BubbleData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static BubbleData GetRootAsBubbleData(ByteBuffer _bb) { return GetRootAsBubbleData(_bb, new BubbleData()); }
  public static BubbleData GetRootAsBubbleData(ByteBuffer _bb, BubbleData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public BubbleData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public short BubbleType { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short Col { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short Row { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short ColorMask { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public bool IsRandomizable { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }
  public short RandomType { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public bool IsRandomComplement { get { int o = __p.__offset(16); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }
  public short RandomComplimentMethod { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short ZallavanLetter { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public bool ZallavanWrongLetter { get { int o = __p.__offset(22); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }
  public short ZallavanRandomLetterIndex { get { int o = __p.__offset(24); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short Amount { get { int o = __p.__offset(26); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public bool IsOn { get { int o = __p.__offset(28); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }
  public short Direction { get { int o = __p.__offset(30); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short State { get { int o = __p.__offset(32); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short Layer { get { int o = __p.__offset(34); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public short Lives { get { int o = __p.__offset(36); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }

  public static Offset<BubbleData> CreateBubbleData(FlatBufferBuilder builder,
      short bubbleType = 0,
      short col = 0,
      short row = 0,
      short colorMask = 0,
      bool isRandomizable = false,
      short randomType = 0,
      bool isRandomComplement = false,
      short randomComplimentMethod = 0,
      short zallavanLetter = 0,
      bool zallavanWrongLetter = false,
      short zallavanRandomLetterIndex = 0,
      short amount = 0,
      bool isOn = false,
      short direction = 0,
      short state = 0,
      short layer = 0,
      short lives = 0) {
    builder.StartObject(17);
    BubbleData.AddLives(builder, lives);
    BubbleData.AddLayer(builder, layer);
    BubbleData.AddState(builder, state);
    BubbleData.AddDirection(builder, direction);
    BubbleData.AddAmount(builder, amount);
    BubbleData.AddZallavanRandomLetterIndex(builder, zallavanRandomLetterIndex);
    BubbleData.AddZallavanLetter(builder, zallavanLetter);
    BubbleData.AddRandomComplimentMethod(builder, randomComplimentMethod);
    BubbleData.AddRandomType(builder, randomType);
    BubbleData.AddColorMask(builder, colorMask);
    BubbleData.AddRow(builder, row);
    BubbleData.AddCol(builder, col);
    BubbleData.AddBubbleType(builder, bubbleType);
    BubbleData.AddIsOn(builder, isOn);
    BubbleData.AddZallavanWrongLetter(builder, zallavanWrongLetter);
    BubbleData.AddIsRandomComplement(builder, isRandomComplement);
    BubbleData.AddIsRandomizable(builder, isRandomizable);
    return BubbleData.EndBubbleData(builder);
  }

  public static void StartBubbleData(FlatBufferBuilder builder) { builder.StartObject(17); }
  public static void AddBubbleType(FlatBufferBuilder builder, short bubbleType) { builder.AddShort(0, bubbleType, 0); }
  public static void AddCol(FlatBufferBuilder builder, short col) { builder.AddShort(1, col, 0); }
  public static void AddRow(FlatBufferBuilder builder, short row) { builder.AddShort(2, row, 0); }
  public static void AddColorMask(FlatBufferBuilder builder, short colorMask) { builder.AddShort(3, colorMask, 0); }
  public static void AddIsRandomizable(FlatBufferBuilder builder, bool isRandomizable) { builder.AddBool(4, isRandomizable, false); }
  public static void AddRandomType(FlatBufferBuilder builder, short randomType) { builder.AddShort(5, randomType, 0); }
  public static void AddIsRandomComplement(FlatBufferBuilder builder, bool isRandomComplement) { builder.AddBool(6, isRandomComplement, false); }
  public static void AddRandomComplimentMethod(FlatBufferBuilder builder, short randomComplimentMethod) { builder.AddShort(7, randomComplimentMethod, 0); }
  public static void AddZallavanLetter(FlatBufferBuilder builder, short zallavanLetter) { builder.AddShort(8, zallavanLetter, 0); }
  public static void AddZallavanWrongLetter(FlatBufferBuilder builder, bool zallavanWrongLetter) { builder.AddBool(9, zallavanWrongLetter, false); }
  public static void AddZallavanRandomLetterIndex(FlatBufferBuilder builder, short zallavanRandomLetterIndex) { builder.AddShort(10, zallavanRandomLetterIndex, 0); }
  public static void AddAmount(FlatBufferBuilder builder, short amount) { builder.AddShort(11, amount, 0); }
  public static void AddIsOn(FlatBufferBuilder builder, bool isOn) { builder.AddBool(12, isOn, false); }
  public static void AddDirection(FlatBufferBuilder builder, short direction) { builder.AddShort(13, direction, 0); }
  public static void AddState(FlatBufferBuilder builder, short state) { builder.AddShort(14, state, 0); }
  public static void AddLayer(FlatBufferBuilder builder, short layer) { builder.AddShort(15, layer, 0); }
  public static void AddLives(FlatBufferBuilder builder, short lives) { builder.AddShort(16, lives, 0); }
  public static Offset<BubbleData> EndBubbleData(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BubbleData>(o);
  }
};

public struct ColorRandomizer : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ColorRandomizer __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public short RandomType { get { return __p.bb.GetShort(__p.bb_pos + 0); } }
  public short RandomMethod { get { return __p.bb.GetShort(__p.bb_pos + 2); } }
  public float BlueRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 4); } }
  public float RedRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 8); } }
  public float GreenRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 12); } }
  public float YellowRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 16); } }
  public float PurpleRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 20); } }
  public float TealRandomWeight { get { return __p.bb.GetFloat(__p.bb_pos + 24); } }

  public static Offset<ColorRandomizer> CreateColorRandomizer(FlatBufferBuilder builder, short RandomType, short RandomMethod, float BlueRandomWeight, float RedRandomWeight, float GreenRandomWeight, float YellowRandomWeight, float PurpleRandomWeight, float TealRandomWeight) {
    builder.Prep(4, 28);
    builder.PutFloat(TealRandomWeight);
    builder.PutFloat(PurpleRandomWeight);
    builder.PutFloat(YellowRandomWeight);
    builder.PutFloat(GreenRandomWeight);
    builder.PutFloat(RedRandomWeight);
    builder.PutFloat(BlueRandomWeight);
    builder.PutShort(RandomMethod);
    builder.PutShort(RandomType);
    return new Offset<ColorRandomizer>(builder.Offset);
  }
};

public struct ColorWeight : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ColorWeight __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public short Color { get { return __p.bb.GetShort(__p.bb_pos + 0); } }
  public float Weight { get { return __p.bb.GetFloat(__p.bb_pos + 4); } }

  public static Offset<ColorWeight> CreateColorWeight(FlatBufferBuilder builder, short Color, float Weight) {
    builder.Prep(4, 8);
    builder.PutFloat(Weight);
    builder.Pad(2);
    builder.PutShort(Color);
    return new Offset<ColorWeight>(builder.Offset);
  }
};

public struct KeyBoolValue : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static KeyBoolValue GetRootAsKeyBoolValue(ByteBuffer _bb) { return GetRootAsKeyBoolValue(_bb, new KeyBoolValue()); }
  public static KeyBoolValue GetRootAsKeyBoolValue(ByteBuffer _bb, KeyBoolValue obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public KeyBoolValue __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Key { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetKeyBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetKeyBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public bool Value { get { int o = __p.__offset(6); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }

  public static Offset<KeyBoolValue> CreateKeyBoolValue(FlatBufferBuilder builder,
      StringOffset keyOffset = default(StringOffset),
      bool value = false) {
    builder.StartObject(2);
    KeyBoolValue.AddKey(builder, keyOffset);
    KeyBoolValue.AddValue(builder, value);
    return KeyBoolValue.EndKeyBoolValue(builder);
  }

  public static void StartKeyBoolValue(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddKey(FlatBufferBuilder builder, StringOffset keyOffset) { builder.AddOffset(0, keyOffset.Value, 0); }
  public static void AddValue(FlatBufferBuilder builder, bool value) { builder.AddBool(1, value, false); }
  public static Offset<KeyBoolValue> EndKeyBoolValue(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<KeyBoolValue>(o);
  }
};

public struct KeyShortValue : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static KeyShortValue GetRootAsKeyShortValue(ByteBuffer _bb) { return GetRootAsKeyShortValue(_bb, new KeyShortValue()); }
  public static KeyShortValue GetRootAsKeyShortValue(ByteBuffer _bb, KeyShortValue obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public KeyShortValue __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Key { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetKeyBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetKeyBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public short Value { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }

  public static Offset<KeyShortValue> CreateKeyShortValue(FlatBufferBuilder builder,
      StringOffset keyOffset = default(StringOffset),
      short value = 0) {
    builder.StartObject(2);
    KeyShortValue.AddKey(builder, keyOffset);
    KeyShortValue.AddValue(builder, value);
    return KeyShortValue.EndKeyShortValue(builder);
  }

  public static void StartKeyShortValue(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddKey(FlatBufferBuilder builder, StringOffset keyOffset) { builder.AddOffset(0, keyOffset.Value, 0); }
  public static void AddValue(FlatBufferBuilder builder, short value) { builder.AddShort(1, value, 0); }
  public static Offset<KeyShortValue> EndKeyShortValue(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<KeyShortValue>(o);
  }
};

};  // namespace QuameVio.BubbleShooter.FlatBuffers
