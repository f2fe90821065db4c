/*
 * Packable message carrying the current top scorer's name and points, written points first and
 * then the name; Clone copies both into a pooled instance.
 */
namespace Common
{
    public sealed class HighestScoreUpdateMessage : PackedDataMessage
    {
        public HighestScoreUpdateMessage()
            : base( MessageType.HighestScoreUpdate )
        { }

        public string playerName { get; set; }

        public ushort playerPoints { get; set; }

        protected override sealed int GetByteSize()
        {
            // The fixed 3 bytes plus the name's byte size must match what Serialize writes,
            // because ClientPackMessage lays sub-messages out by this value.
            return 3 + playerName.GetByteSize();
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            s.Write( playerPoints );
            s.Write( playerName );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            playerPoints = s.ReadHalf();
            playerName = s.ReadString();
        }

        public override sealed PackedDataMessage Clone()
        {
            var clone = MessagePool.Get<HighestScoreUpdateMessage>();

            clone.playerPoints = playerPoints;
            clone.playerName = playerName;

            return clone;
        }
    }
}
