using System;
using System.Collections.Generic;

namespace Common
{
    public sealed class PlayerDisconnectPackMessage : PackedDataMessage, IDisposable, IListMessage<byte>
    {
        public const int bytesPerPlayer = 1;

        public PlayerDisconnectPackMessage()
            : base( MessageType.PlayerDisconnectPack )
        { }

        /// <summary>
        /// The list of IDs of players to disconnect during this message.
        /// Will never be more than byte.MaxValue.
        /// To get how many disconnects are included in this message, use Count.
        /// This property can be null.
        /// </summary>
        public List<byte> data { get; set; }

        /// <summary>
        /// Example: three IDs give 1 + 3 = 4 body bytes. data must be non-null here, in Serialize
        /// and in Clone.
        /// </summary>
        protected override sealed int GetByteSize()
        {
            return 1 + data.Count;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            // The count field is one byte, so at most 255 IDs are written.
            var size = (byte)UnityEngine.Mathf.Min( data.Count, byte.MaxValue );
            s.Write( size );
            for ( int i = 0; i < size; ++i )
            {
                s.Write( data[i] );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            byte count = s.ReadByte();
            // The list comes from ListBufferPool and goes back in Dispose.
            data = ListBufferPool.GetBuffer<byte>( count );
            for( int i = 0; i < count; ++i )
            {
                data.Add( s.ReadByte() );
            }
        }

        public void Dispose()
        {
            ListBufferPool.ReturnBuffer( data );
            data = null;
        }

        /// <summary>
        /// The clone gets its own pooled list, so disposing either message leaves the other's data
        /// intact.
        /// </summary>
        public override sealed PackedDataMessage Clone()
        {
            var clone = MessagePool.Get<PlayerDisconnectPackMessage>();
            clone.data = ListBufferPool.GetBuffer<byte>( data.Count );
            clone.data.AddRange( data );

            return clone;
        }
    }
}
