/*
 * Packable list of powers after a two-byte count. Each power is written as a type byte, a position
 * and its remaining life squeezed into a 16-bit half float. Deserialize and Clone take the list
 * from ListBufferPool, and Dispose returns it and sets data to null.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public sealed class PowerUpdateMessage : PackedDataMessage, IListMessage<PowerData>, IDisposable
    {
        public const int bytesPerPower = 7;

        public PowerUpdateMessage()
            : base( MessageType.PowerUpdate )
        { }

        /// <summary>
        /// The list of power updates.
        /// The Count of this list will never be more than ushort.MaxValue.
        /// </summary>
        public List<PowerData> data { get; set; }

        protected override sealed int GetByteSize()
        {
            // 2 count bytes plus 7 per power (1 type, 4 position, 2 life), so 10 powers give 72,
            // or 73 with the tag.
            return 2 + ( data.Count * bytesPerPower );
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            var count = (ushort)data.Count;
            s.Write( count );

            for( int i = 0; i < count; ++i )
            {
                var power = data[i];

                s.Write( (byte)power.type );
                s.Write( power.position );
                // A half float keeps about three significant decimal digits, so the lifeLeft read
                // back can differ slightly from the value sent.
                s.Write( UnityEngine.Mathf.FloatToHalf( power.lifeLeft ) );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            var listCount = s.ReadHalf();
            data = ListBufferPool.GetBuffer<PowerData>( listCount );

            for( int i = 0; i < listCount; ++i )
            {
                data.Add( new PowerData
                {
                    type = (PowerType)s.ReadByte(),
                    position = s.ReadVector2(),
                    lifeLeft = UnityEngine.Mathf.HalfToFloat( s.ReadHalf() )
                } );
            }
        }

        public void Dispose()
        {
            ListBufferPool.ReturnBuffer( data );
            data = null;
        }

        public override sealed PackedDataMessage Clone()
        {
            var clone = MessagePool.Get<PowerUpdateMessage>();
            clone.data = ListBufferPool.GetBuffer<PowerData>( data.Count );
            clone.data.AddRange( data );

            return clone;
        }
    }
}
