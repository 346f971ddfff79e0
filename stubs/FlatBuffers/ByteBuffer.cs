// Stand-in for FlatBuffers.ByteBuffer (old FlatBuffers C# runtime): forwards the byte work to Google.FlatBuffers.ByteBuffer.
using System;

namespace FlatBuffers
{
    /// <summary>
    /// Every member forwards to the Google.FlatBuffers.ByteBuffer held in Inner, and Get and
    /// GetByte both read one byte. The internal constructor lets Duplicate and FlatBufferBuilder
    /// wrap an inner buffer that already exists instead of making a new one.
    /// </summary>
    public class ByteBuffer
    {
        internal readonly Google.FlatBuffers.ByteBuffer Inner;

        public ByteBuffer(byte[] buffer) : this(new Google.FlatBuffers.ByteBuffer(buffer)) { }
        public ByteBuffer(byte[] buffer, int pos) : this(new Google.FlatBuffers.ByteBuffer(buffer, pos)) { }
        public ByteBuffer(int size) : this(new Google.FlatBuffers.ByteBuffer(size)) { }
        internal ByteBuffer(Google.FlatBuffers.ByteBuffer inner) { Inner = inner; }

        public int Position { get { return Inner.Position; } set { Inner.Position = value; } }
        public int Length { get { return Inner.Length; } }

        public void Reset() { Inner.Reset(); }
        public ByteBuffer Duplicate() { return new ByteBuffer(Inner.Duplicate()); }
        public byte[] ToArray(int pos, int len) { return Inner.ToArray(pos, len); }
        public T[] ToArray<T>(int pos, int len) where T : struct { return Inner.ToArray<T>(pos, len); }
        public byte[] ToSizedArray() { return Inner.ToSizedArray(); }
        public byte[] ToFullArray() { return Inner.ToFullArray(); }
        public ArraySegment<byte> ToArraySegment(int pos, int len) { return Inner.ToArraySegment(pos, len); }

        public byte Get(int index) { return Inner.Get(index); }
        public byte GetByte(int index) { return Inner.Get(index); }
        public sbyte GetSbyte(int index) { return Inner.GetSbyte(index); }
        public short GetShort(int offset) { return Inner.GetShort(offset); }
        public ushort GetUshort(int offset) { return Inner.GetUshort(offset); }
        public int GetInt(int offset) { return Inner.GetInt(offset); }
        public uint GetUint(int offset) { return Inner.GetUint(offset); }
        public long GetLong(int offset) { return Inner.GetLong(offset); }
        public ulong GetUlong(int offset) { return Inner.GetUlong(offset); }
        public float GetFloat(int offset) { return Inner.GetFloat(offset); }
        public double GetDouble(int offset) { return Inner.GetDouble(offset); }
        public string GetStringUTF8(int startPos, int len) { return Inner.GetStringUTF8(startPos, len); }

        public void PutSbyte(int offset, sbyte value) { Inner.PutSbyte(offset, value); }
        public void PutByte(int offset, byte value) { Inner.PutByte(offset, value); }
        public void PutByte(int offset, byte value, int count) { Inner.PutByte(offset, value, count); }
        public void Put(int offset, byte value) { Inner.Put(offset, value); }
        public void PutShort(int offset, short value) { Inner.PutShort(offset, value); }
        public void PutUshort(int offset, ushort value) { Inner.PutUshort(offset, value); }
        public void PutInt(int offset, int value) { Inner.PutInt(offset, value); }
        public void PutUint(int offset, uint value) { Inner.PutUint(offset, value); }
        public void PutLong(int offset, long value) { Inner.PutLong(offset, value); }
        public void PutUlong(int offset, ulong value) { Inner.PutUlong(offset, value); }
        public void PutFloat(int offset, float value) { Inner.PutFloat(offset, value); }
        public void PutDouble(int offset, double value) { Inner.PutDouble(offset, value); }
        public void PutStringUTF8(int offset, string value) { Inner.PutStringUTF8(offset, value); }
    }
}
