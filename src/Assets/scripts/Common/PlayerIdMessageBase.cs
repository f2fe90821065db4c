/*
 * Base for packable messages about one player. It writes a one-byte playerId right after the tag,
 * and the subclasses here call base first, so the id precedes their own fields.
 */
namespace Common
{
    public abstract class PlayerIdMessageBase : PackedDataMessage
    {
        public PlayerIdMessageBase( MessageType type )
            : base( type )
        { }

        public byte playerId { get; set; }

        protected override int GetByteSize()
        {
            return 1;
        }

        protected override void Serialize( NetSerializer s )
        {
            s.Write( playerId );
        }

        protected override void Deserialize( NetDeserializer s )
        {
            playerId = s.ReadByte();
        }
    }
}
