/*
 * Tag-only message with no payload, one byte on the wire.
 */
namespace Common
{
    public sealed class ServerShutdownMessage : DataMessage
    {
        public ServerShutdownMessage()
            : base( MessageType.ServerShutdown )
        { }
    }
}
