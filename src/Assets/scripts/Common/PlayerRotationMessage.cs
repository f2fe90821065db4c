/*
 * Standalone message with a single rotation byte, two bytes in total with the tag; as a plain
 * DataMessage it cannot be added to a pack.
 */
namespace Common
{
    public sealed class PlayerRotationMessage : DataMessage
    {
        public PlayerRotationMessage()
            : base( MessageType.PlayerRotation )
        { }

        public byte rotation { get; set; }

        protected override sealed int GetByteSize()
        {
            return 1;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            s.Write( rotation );
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            rotation = s.ReadByte();
        }
    }
}
