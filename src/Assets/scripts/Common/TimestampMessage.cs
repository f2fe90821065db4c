/*
 * Standalone message pairing a client time and a server time as two 4-byte floats, eight bytes of
 * payload.
 */
namespace Common
{
    public sealed class TimestampMessage : DataMessage
    {
        public TimestampMessage()
            : base( MessageType.Timestamp )
        { }

        public float serverTime { get; set; }

        public float clientTime { get; set; }


        protected override sealed int GetByteSize()
        {
            return 8;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            // Client time is written first and read first; swapping the order on only one side
            // would exchange the two values.
            s.Write( clientTime );
            s.Write( serverTime );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            clientTime = s.ReadFloat();
            serverTime = s.ReadFloat();
        }
    }
}
