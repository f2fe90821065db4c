/*
 * Tag-only message with no payload, so it is one byte on the wire.
 */
namespace Common
{
    public sealed class PlayerDisconnectMessage : DataMessage
    {
        public PlayerDisconnectMessage()
            : base( MessageType.PlayerDisconnect )
        { }
    }
}
