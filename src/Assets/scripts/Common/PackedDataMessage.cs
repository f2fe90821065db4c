/*
 * Base for messages that can go inside a pack; each must produce a pooled Clone.
 */
namespace Common
{
    public abstract class PackedDataMessage : DataMessage
    {
        public PackedDataMessage( MessageType type )
            : base( type )
        { }

        public abstract PackedDataMessage Clone();
    }
}
