/*
 * Packable list of point entries after a two-byte count, each entry a type byte and a position.
 * Deserialize and Clone take their lists from ListBufferPool, and Dispose gives the list back and
 * leaves data null.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public sealed class PointUpdateMessage : PackedDataMessage, IListMessage<PointData>, IDisposable
    {
        public const int bytesPerPoint = 5;

        public PointUpdateMessage()
            : base( MessageType.PointUpdate )
        { }

        public List<PointData> data { get; set; }

        protected override sealed int GetByteSize()
        {
            // 2 count bytes plus 5 per point, so 3 points give 17, or 18 with the tag.
            return 2 + ( data.Count * bytesPerPoint );
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            var count = data.Count;
            // The count goes out as two bytes, which is why the size starts at 2 rather than 1 as
            // in byte-counted lists.
            s.Write( (ushort)count );

            for ( int i = 0; i < count; ++i )
            {
                var update = data[i];

                s.Write( (byte)update.type );
                s.Write( update.position );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            var count = s.ReadHalf();
            data = ListBufferPool.GetBuffer<PointData>( count );

            for ( int i = 0; i < count; ++i )
            {
                data.Add( new PointData
                {
                    type = (PointType)s.ReadByte(),
                    position = s.ReadVector2()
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
            var clone = MessagePool.Get<PointUpdateMessage>();
            // The clone gets its own pooled list, so disposing either message leaves the other's
            // list in place.
            clone.data = ListBufferPool.GetBuffer<PointData>( data.Count );
            clone.data.AddRange( data );

            return clone;
        }
    }
}
