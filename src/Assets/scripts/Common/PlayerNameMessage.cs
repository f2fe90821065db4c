/*
 * Standalone message carrying skin type, dash mode and player name, written and read in that
 * order; as a plain DataMessage it has no Clone and cannot join a pack.
 */
namespace Common
{
    public sealed class PlayerNameMessage : DataMessage
    {
        public PlayerNameMessage()
            : base( MessageType.PlayerName )
        { }

        public SkinType skinType { get; set; }

        public DashMode dashMode { get; set; }

        public string playerName { get; set; }

        protected override sealed int GetByteSize()
        {
            // The fixed 3 bytes, two of which are the skin and dash bytes, plus the name's size.
            return 3 + playerName.GetByteSize();
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            s.Write( (byte)skinType );
            s.Write( (byte)dashMode );
            s.Write( playerName );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            skinType = (SkinType)s.ReadByte();
            dashMode = (DashMode)s.ReadByte();
            playerName = s.ReadString();
        }
    }
}
