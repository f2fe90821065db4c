/*
 * Packable report that a player ate a power, carrying the power's position after the id.
 */
using UnityEngine;

namespace Common
{
    public sealed class PowerEatenMessage : PlayerIdMessageBase
    {
        public PowerEatenMessage()
            : base( MessageType.PowerEaten )
        { }

        public Vector2 position { get; set; }

        protected override sealed int GetByteSize()
        {
            // 4 bytes for the position, so the message is 6 bytes with the id and the tag.
            return base.GetByteSize() + 4;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            base.Serialize( s );

            s.Write( position );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            base.Deserialize( s );

            position = s.ReadVector2();
        }

        public override sealed PackedDataMessage Clone()
        {
            // Pooled copy with the same id and position.
            var clone = MessagePool.Get<PowerEatenMessage>( playerId );

            clone.position = position;

            return clone;
        }
    }
}
