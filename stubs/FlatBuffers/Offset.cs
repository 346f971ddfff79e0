// Stand-in for FlatBuffers.Offset<T>, StringOffset, VectorOffset and IFlatbufferObject (old FlatBuffers C# runtime).
using System;

namespace FlatBuffers
{
    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    }

    public struct Offset<T> where T : struct
    {
        public int Value;
        public Offset(int value) { Value = value; }
    }

    public struct StringOffset
    {
        public int Value;
        public StringOffset(int value) { Value = value; }
    }

    public struct VectorOffset
    {
        public int Value;
        public VectorOffset(int value) { Value = value; }
    }
}
