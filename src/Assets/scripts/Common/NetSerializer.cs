using System;
using System.Text;
using UnityEngine;

namespace Common
{
    public sealed class NetSerializer
    {
        /// <summary>
        /// One shared instance; its index carries over between writes until ResetIndex is called.
        /// </summary>
        public static readonly NetSerializer instance = new NetSerializer();

        /// <summary>
        /// Writes never grow the buffer. Call EnsureBufferSize before writing a larger message, or
        /// the indexing throws.
        /// </summary>
        public byte[] buffer = new byte[1400];

        public int currentIndex;

        public void EnsureBufferSize( int size )
        {
            if ( buffer.Length < size )
            {
                // Array.Resize keeps the bytes already written.
                Array.Resize( ref buffer, size );
            }
        }

        public void ResetIndex()
        {
            currentIndex = 0;
        }

        public void Write( byte value )
        {
            buffer[currentIndex++] = value;
        }

        public void Write( MessageType value )
        {
            Write( (byte)value );
        }

        public void Write( ushort value )
        {
            // Little-endian, matching NetDeserializer.ReadHalf.
            buffer[currentIndex++] = (byte)value;
            buffer[currentIndex++] = (byte)( value >> 8 );
        }

        public void Write( float value )
        {
            // Sends the raw 32 bits, so the float arrives exact, unlike the Vector2 halves.
            int bits = new FloatIntUnion { f = value }.i;
            Write( (ushort)bits );
            Write( (ushort)( bits >> 16 ) );
        }

        public void Write( Vector2 value )
        {
            // Half precision: between 32 and 64 the step is 0.03125, so a coordinate of 49.99
            // arrives as 50.
            Write( Mathf.FloatToHalf( value.x ) );
            Write( Mathf.FloatToHalf( value.y ) );
        }

        public void Write( string value )
        {
            // Text goes after a reserved length byte. The length is stored in one byte, so the
            // encoded text must stay within 255 bytes.
            int length = Encoding.UTF8.GetBytes( value, 0, value.Length, buffer, currentIndex + 1 );
            buffer[currentIndex] = (byte)length;
            currentIndex += length + 1;
        }

        public void Write( byte[] src, int srcIndex, int length )
        {
            Buffer.BlockCopy( src, srcIndex, buffer, currentIndex, length );
            currentIndex += length;
        }
    }
}
