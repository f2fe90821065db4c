using System;
using System.Collections.Generic;

namespace Common
{
    public sealed class PlayerUpdateMessage : PackedDataMessage, IDisposable, IListMessage<PlayerUpdateData>
    {
        /// <summary>
        /// 16 = id 1 + rotation 1 + points 2 + position 4 + velocity 4 + timestamp 4.
        /// </summary>
        public const int playerByteSize = 16;

        public PlayerUpdateMessage()
            : base( MessageType.PlayerUpdate )
        { }

        /// <summary>
        /// The list of updates for players.
        /// Will never have more than byte.MaxValue updates.
        /// Use Count to get the amount of updates included in the message.
        /// The capacity of this list can be higher than the actual amount
        /// of updates, do not rely on Capacity.
        /// The Count can be 0, expect this rarely.
        /// </summary>
        public List<PlayerUpdateData> data { get; set; }

        /// <summary>
        /// Example: 3 updates give 1 + 3 × 16 = 49 body bytes, or 50 with the type byte.
        /// </summary>
        protected override sealed int GetByteSize()
        {
            return 1 + ( data.Count * playerByteSize );
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            var count = data.Count;
            // The count travels as one byte, which matches the documented limit of 255 updates.
            s.Write( (byte)count );

            for ( int i = 0; i < count; ++i )
            {
                var update = data[i];

                s.Write( update.playerId );
                s.Write( update.rotation );
                s.Write( update.points );
                s.Write( update.position );
                s.Write( update.velocity );
                s.Write( update.timestamp );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            byte listLength = s.ReadByte();

            data = ListBufferPool.GetBuffer<PlayerUpdateData>( listLength );

            for ( int i = 0; i < listLength; ++i )
            {
                // Initializer assignments run top to bottom, so the read order matches the write
                // order in Serialize. Change both together.
                data.Add( new PlayerUpdateData
                {
                    playerId = s.ReadByte(),
                    rotation = s.ReadByte(),
                    points = s.ReadHalf(),
                    position = s.ReadVector2(),
                    velocity = s.ReadVector2(),
                    timestamp = s.ReadFloat()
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
            var clone = MessagePool.Get<PlayerUpdateMessage>();
            clone.data = ListBufferPool.GetBuffer<PlayerUpdateData>( data.Count );
            clone.data.AddRange( data );

            return clone;
        }
    }
}
