/*
 * Packable report that a player was eaten, carrying a position, a kill count and an eaten type
 * after the id, in that order on both write and read.
 */
using UnityEngine;

namespace Common
{
    public sealed class PlayerEatenMessage : PlayerIdMessageBase
    {
        public PlayerEatenMessage()
            : base( MessageType.PlayerEaten )
        { }

        public Vector2 position { get; set; }

        public EatenType eatenType { get; set; }

        public ushort killCount { get; set; }

        protected override sealed int GetByteSize()
        {
            // 7 is a 4-byte position, a 2-byte kill count and 1 type byte; with the id and the
            // tag, the message totals 9 bytes.
            return base.GetByteSize() + 7;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            base.Serialize( s );

            s.Write( position );
            s.Write( killCount );
            s.Write( (byte)eatenType );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            base.Deserialize( s );

            position = s.ReadVector2();
            killCount = s.ReadHalf();
            eatenType = (EatenType)s.ReadByte();
        }

        public override sealed PackedDataMessage Clone()
        {
            // Pooled copy with the same playerId and the other fields copied.
            var clone = MessagePool.Get<PlayerEatenMessage>( playerId );

            clone.position = position;
            clone.killCount = killCount;
            clone.eatenType = eatenType;

            return clone;
        }
    }
}
