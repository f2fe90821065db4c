/*
 * Base of every network message: a one-byte MessageType tag followed by fields that subclasses
 * write and read through the protected Serialize, Deserialize and GetByteSize overrides.
 * Serialize() and Deserialize(byte[]) handle a standalone message from the start of a buffer.
 * PackSerialize and PackDeserialize work at the serializer's current position, so several messages
 * can share one buffer.
 */
namespace Common
{
    public abstract class DataMessage
    {
        protected MessageType _type;

        public DataMessage( MessageType type )
        {
            _type = type;
        }

        public MessageType type { get { return _type; } }

        protected virtual void Serialize( NetSerializer s )
        {
            // nothing to serialize by default
        }

        protected virtual void Deserialize( NetDeserializer s )
        {
            // nothing to deserialize by default
        }

        protected virtual int GetByteSize()
        {
            return 0;
        }

        public int GetTotalByteSize()
        {
            // buffer size of messagetype + byte size of this object
            return 1 + GetByteSize();
        }

        public byte[] Serialize()
        {
            var serializer = NetSerializer.instance;
            // The buffer is sized for the whole message and the index is reset before the tag is
            // written, so the tag lands at the start.
            serializer.EnsureBufferSize( GetTotalByteSize() );
            serializer.ResetIndex();

            serializer.Write( _type );
            Serialize( serializer );

            return serializer.buffer;
        }

        public byte[] PackSerialize( NetSerializer s )
        {
            s.Write( _type );
            Serialize( s );

            return s.buffer;
        }

        public void Deserialize( byte[] buffer )
        {
            var deserializer = NetDeserializerPool.Get( buffer );
            _type = deserializer.ReadType();
            Deserialize( deserializer );

            NetDeserializerPool.Return( deserializer );
        }

        public void PackDeserialize( NetDeserializer deserializer, int startIdx )
        {
            // Moving the cursor first lets a pack decode a sub-message at any offset.
            deserializer.currentIndex = startIdx;
            _type = deserializer.ReadType();
            Deserialize( deserializer );
        }

        public override string ToString()
        {
            return "[" + base.ToString() + ": total byte size == " +
                    GetTotalByteSize() + "]";
        }
    }
}
