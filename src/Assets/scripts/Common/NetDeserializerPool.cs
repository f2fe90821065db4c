using System.Collections.Generic;

namespace Common
{
    public static class NetDeserializerPool
    {
        private static readonly Stack<NetDeserializer> _deserializers = new Stack<NetDeserializer>();

        public static NetDeserializer Get( byte[] buffer )
        {
            var deserializer = _deserializers.Count > 0 ? _deserializers.Pop() : new NetDeserializer();
            deserializer.buffer = buffer;
            // Reads restart at the beginning of the new buffer.
            deserializer.currentIndex = 0;

            return deserializer;
        }

        public static void Return( NetDeserializer deserializer )
        {
            // Clearing the reference stops a pooled deserializer from keeping the array alive.
            deserializer.buffer = null;
            _deserializers.Push( deserializer );
        }
    }
}
