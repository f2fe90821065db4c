using System.Text;
using UnityEngine;

namespace Common
{
    public sealed class NetDeserializer
    {
        public byte[] buffer;

        public int currentIndex;

        public byte ReadByte()
        {
            return buffer[currentIndex++];
        }

        public ushort ReadHalf()
        {
            // Low byte first, the order NetSerializer.Write(ushort) uses.
            return (ushort)( ReadByte() | ( ReadByte() << 8 ) );
        }

        public float ReadFloat()
        {
            // Operands evaluate left to right, so the low half is read first; the bits become the
            // float unchanged.
            return new FloatIntUnion { i = ReadHalf() | ( ReadHalf() << 16 ) }.f;
        }

        public Vector2 ReadVector2()
        {
            return new Vector2( Mathf.HalfToFloat( ReadHalf() ), Mathf.HalfToFloat( ReadHalf() ) );
        }

        public string ReadString()
        {
            // One length byte, so strings carry at most 255 encoded bytes.
            int length = ReadByte();
            string value = Encoding.UTF8.GetString( buffer, currentIndex, length );
            currentIndex += length;
            return value;
        }

        public MessageType ReadType()
        {
            return (MessageType)ReadByte();
        }

        public MessageType PeekType()
        {
            // Does not advance currentIndex.
            return (MessageType)buffer[currentIndex];
        }
    }
}
