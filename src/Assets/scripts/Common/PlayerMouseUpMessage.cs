/*
 * Tag-only message with no payload, one byte on the wire.
 */
namespace Common
{
    public sealed class PlayerMouseUpMessage : DataMessage
    {
        public PlayerMouseUpMessage()
            : base( MessageType.PlayerMouseUp )
        { }
    }
}
