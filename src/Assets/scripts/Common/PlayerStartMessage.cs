/*
 * Packable message starting a player with a color and a position after the id, in the same order
 * on write and read; Clone copies both into a pooled instance with the same id.
 */
using UnityEngine;

namespace Common
{
    public sealed class PlayerStartMessage : PlayerIdMessageBase
    {
        public PlayerStartMessage()
            : base( MessageType.PlayerStart )
        { }

        public Color playerColor { get; set; }

        public Vector2 position { get; set; }

        protected override sealed int GetByteSize()
        {
            // 5 is one color index byte plus a 4-byte position, so the full message is 7 bytes
            // with the id and the tag.
            return base.GetByteSize() + 5;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            base.Serialize( s );

            s.Write( playerColor.GetColorIndex() );
            s.Write( position );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            base.Deserialize( s );

            playerColor = s.ReadByte().GetColor();
            position = s.ReadVector2();
        }

        public override sealed PackedDataMessage Clone()
        {
            PlayerStartMessage clone = MessagePool.Get<PlayerStartMessage>( playerId );

            clone.playerColor = playerColor;
            clone.position = position;

            return clone;
        }
    }
}
