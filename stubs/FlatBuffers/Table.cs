// Stand-in for FlatBuffers.Table and FlatBuffers.Struct (old FlatBuffers C# runtime): assignable bb/bb_pos, reads forwarded to Google.FlatBuffers.Table.
using System;

namespace FlatBuffers
{
    public struct Table
    {
        public int bb_pos;
        public ByteBuffer bb;

        public ByteBuffer ByteBuffer { get { return bb; } }

        private Google.FlatBuffers.Table G { get { return new Google.FlatBuffers.Table(bb_pos, bb.Inner); } }

        public int __offset(int vtableOffset) { return G.__offset(vtableOffset); }
        public static int __offset(int vtableOffset, int offset, ByteBuffer bb) { return Google.FlatBuffers.Table.__offset(vtableOffset, offset, bb.Inner); }
        public int __indirect(int offset) { return offset + bb.GetInt(offset); }
        public static int __indirect(int offset, ByteBuffer bb) { return offset + bb.GetInt(offset); }
        public string __string(int offset) { return G.__string(offset); }
        public int __vector_len(int offset) { return G.__vector_len(offset); }
        public int __vector(int offset) { return G.__vector(offset); }
        public ArraySegment<byte>? __vector_as_arraysegment(int offset) { return G.__vector_as_arraysegment(offset); }
        public T[] __vector_as_array<T>(int offset) where T : struct { return G.__vector_as_array<T>(offset); }

        public T __union<T>(int offset) where T : struct, IFlatbufferObject
        {
            T t = new T();
            t.__init(__indirect(offset + bb_pos), bb);
            return t;
        }

        public static bool __has_identifier(ByteBuffer bb, string ident) { return Google.FlatBuffers.Table.__has_identifier(bb.Inner, ident); }
    }

    public struct Struct
    {
        public int bb_pos;
        public ByteBuffer bb;
    }
}
