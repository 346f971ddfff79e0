// Stand-in for FlatBuffers.FlatBufferBuilder (old FlatBuffers C# runtime): StartObject/EndObject API over Google.FlatBuffers.FlatBufferBuilder.
using System;

namespace FlatBuffers
{
    /// <summary>
    /// Each call forwards to the wrapped Google.FlatBuffers.FlatBufferBuilder. StartObject and
    /// EndObject map to StartTable and EndTable, returned offsets are rewrapped as VectorOffset or
    /// StringOffset, and a builder made from a ByteBuffer writes into that buffer's Inner.
    /// </summary>
    public class FlatBufferBuilder
    {
        private readonly Google.FlatBuffers.FlatBufferBuilder b;

        public FlatBufferBuilder(int initialSize) { b = new Google.FlatBuffers.FlatBufferBuilder(initialSize); }
        public FlatBufferBuilder(ByteBuffer buffer) { b = new Google.FlatBuffers.FlatBufferBuilder(buffer.Inner); }

        public bool ForceDefaults { get { return b.ForceDefaults; } set { b.ForceDefaults = value; } }
        public int Offset { get { return b.Offset; } }
        /// <summary>
        /// Each read returns a new wrapper around the same inner buffer, so two reads are not the
        /// same object, unlike the old runtime, which returns its single buffer instance every
        /// time.
        /// </summary>
        public ByteBuffer DataBuffer { get { return new ByteBuffer(b.DataBuffer); } }

        public void Clear() { b.Clear(); }
        public void Pad(int size) { b.Pad(size); }
        public void Prep(int size, int additionalBytes) { b.Prep(size, additionalBytes); }

        public void PutBool(bool x) { b.PutBool(x); }
        public void PutSbyte(sbyte x) { b.PutSbyte(x); }
        public void PutByte(byte x) { b.PutByte(x); }
        public void PutShort(short x) { b.PutShort(x); }
        public void PutUshort(ushort x) { b.PutUshort(x); }
        public void PutInt(int x) { b.PutInt(x); }
        public void PutUint(uint x) { b.PutUint(x); }
        public void PutLong(long x) { b.PutLong(x); }
        public void PutUlong(ulong x) { b.PutUlong(x); }
        public void PutFloat(float x) { b.PutFloat(x); }
        public void PutDouble(double x) { b.PutDouble(x); }

        public void AddBool(bool x) { b.AddBool(x); }
        public void AddSbyte(sbyte x) { b.AddSbyte(x); }
        public void AddByte(byte x) { b.AddByte(x); }
        public void AddShort(short x) { b.AddShort(x); }
        public void AddUshort(ushort x) { b.AddUshort(x); }
        public void AddInt(int x) { b.AddInt(x); }
        public void AddUint(uint x) { b.AddUint(x); }
        public void AddLong(long x) { b.AddLong(x); }
        public void AddUlong(ulong x) { b.AddUlong(x); }
        public void AddFloat(float x) { b.AddFloat(x); }
        public void AddDouble(double x) { b.AddDouble(x); }
        public void Add<T>(T[] x) where T : struct { b.Add(x); }
        public void AddOffset(int off) { b.AddOffset(off); }

        public void StartVector(int elemSize, int count, int alignment) { b.StartVector(elemSize, count, alignment); }
        public VectorOffset EndVector() { return new VectorOffset(b.EndVector().Value); }
        public void Nested(int obj) { b.Nested(obj); }
        public void NotNested() { b.NotNested(); }

        public void StartObject(int numfields) { b.StartTable(numfields); }
        public int EndObject() { return b.EndTable(); }
        public void Slot(int voffset) { b.Slot(voffset); }

        public void AddBool(int o, bool x, bool d) { b.AddBool(o, x, d); }
        public void AddSbyte(int o, sbyte x, int d) { b.AddSbyte(o, x, (sbyte)d); }
        public void AddByte(int o, byte x, int d) { b.AddByte(o, x, (byte)d); }
        public void AddShort(int o, short x, int d) { b.AddShort(o, x, d); }
        public void AddUshort(int o, ushort x, ushort d) { b.AddUshort(o, x, d); }
        public void AddInt(int o, int x, int d) { b.AddInt(o, x, d); }
        public void AddUint(int o, uint x, uint d) { b.AddUint(o, x, d); }
        public void AddLong(int o, long x, long d) { b.AddLong(o, x, d); }
        public void AddUlong(int o, ulong x, ulong d) { b.AddUlong(o, x, d); }
        public void AddFloat(int o, float x, double d) { b.AddFloat(o, x, d); }
        public void AddDouble(int o, double x, double d) { b.AddDouble(o, x, d); }
        public void AddOffset(int o, int x, int d) { b.AddOffset(o, x, d); }
        public void AddStruct(int voffset, int x, int d) { b.AddStruct(voffset, x, d); }

        public StringOffset CreateString(string s) { return new StringOffset(b.CreateString(s).Value); }
        public StringOffset CreateSharedString(string s) { return new StringOffset(b.CreateSharedString(s).Value); }

        public void Required(int table, int field) { b.Required(table, field); }
        public void Finish(int rootTable) { b.Finish(rootTable); }
        public void Finish(int rootTable, string fileIdentifier) { b.Finish(rootTable, fileIdentifier); }
        public void FinishSizePrefixed(int rootTable) { b.FinishSizePrefixed(rootTable); }
        public void FinishSizePrefixed(int rootTable, string fileIdentifier) { b.FinishSizePrefixed(rootTable, fileIdentifier); }
        public byte[] SizedByteArray() { return b.SizedByteArray(); }
    }
}
