/*
 * Tag-only message with no payload, one byte on the wire.
 */
namespace Common
{
    public sealed class PlayerMouseDownMessage : DataMessage
    {
        public PlayerMouseDownMessage()
            : base( MessageType.PlayerMouseDown )
        { }
    }
}
