/*
 * Packable announcement of a player: id, color index, position, skin, dash mode and name, written
 * and read in that order. Clone pulls a pooled instance with the same id and copies the other
 * fields.
 */
using UnityEngine;

namespace Common
{
    public sealed class PlayerConnectMessage : PlayerIdMessageBase
    {
        public PlayerConnectMessage()
            : base( MessageType.PlayerConnect )
        { }

        public Color playerColor { get; set; }

        public Vector2 playerPosition { get; set; }

        public SkinType skinType { get; set; }

        public DashMode dashMode { get; set; }

        public string playerName { get; set; }

        protected override sealed int GetByteSize()
        {
            // The fixed 8 bytes beyond the id cover one color byte, a 4-byte position, the skin
            // and dash bytes and one more byte; the name's own size is added on top.
            return base.GetByteSize() + 8 + playerName.GetByteSize();
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            base.Serialize( s );

            // Color travels as one byte from GetColorIndex and is rebuilt by GetColor on read.
            s.Write( playerColor.GetColorIndex() );
            s.Write( playerPosition );
            s.Write( (byte)skinType );
            s.Write( (byte)dashMode );
            s.Write( playerName );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            base.Deserialize( s );

            playerColor = s.ReadByte().GetColor();
            playerPosition = s.ReadVector2();
            skinType = (SkinType)s.ReadByte();
            dashMode = (DashMode)s.ReadByte();
            playerName = s.ReadString();
        }

        public override sealed PackedDataMessage Clone()
        {
            PlayerConnectMessage clone = MessagePool.Get<PlayerConnectMessage>( playerId );

            clone.playerColor = playerColor;
            clone.playerPosition = playerPosition;
            clone.skinType = skinType;
            clone.dashMode = dashMode;
            clone.playerName = playerName;

            return clone;
        }
    }
}
