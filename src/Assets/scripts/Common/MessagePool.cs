/*
 * Recycles message objects, keeping one queue per concrete type that is created on first use. Each
 * Get variant dequeues a waiting instance or creates one with Activator, then optionally fills it:
 * from a whole buffer, from a position in a shared deserializer, or by setting only playerId.
 * Return disposes IDisposable messages and queues them under their runtime type, where later Gets
 * of that type reuse them.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public static class MessagePool
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass instance goes to its own queue and not to its
        /// base type's.
        /// </summary>
        private static readonly IDictionary<Type, Queue<DataMessage>> _messages =
            new Dictionary<Type, Queue<DataMessage>>();

        public static void Preallocate<T>( int preallocation )
            where T : DataMessage, new()
        {
            var queue = GetQueue<T>();

            // A count of zero or less adds nothing.
            for ( int i = 0; i < preallocation; ++i )
            {
                queue.Enqueue( CreateMessage<T>() );
            }
        }

        public static T Get<T>( byte[] buffer ) where T : DataMessage, new()
        {
            T message;
            var queue = GetQueue<T>();

            if ( queue.Count > 0 )
            {
                message = (T)queue.Dequeue();
            }
            else
            {
                message = CreateMessage<T>();
            }

            message.Deserialize( buffer );

            return message;
        }

        public static DataMessage Get( Type type, NetDeserializer deserializer,
            int startIdx )
        {
            DataMessage message;
            var queue = GetQueue( type );

            if ( queue.Count > 0 )
            {
                message = queue.Dequeue();
            }
            else
            {
                message = CreateMessage( type );
            }

            message.PackDeserialize( deserializer, startIdx );
            return message;
        }

        public static T Get<T>( byte playerId ) where T : PlayerIdMessageBase, new()
        {
            T message;
            Queue<DataMessage> queue = GetQueue<T>();

            if ( queue.Count > 0 )
            {
                message = (T)queue.Dequeue();
            }
            else
            {
                message = CreatePlayerMessage<T>();
            }

            // Only playerId is set here; a reused instance keeps every other field from its
            // previous use, so callers must assign them all.
            message.playerId = playerId;

            return message;
        }

        public static T Get<T>() where T : DataMessage, new()
        {
            T message;
            var queue = GetQueue<T>();

            if ( queue.Count > 0 )
            {
                message = (T)queue.Dequeue();
            }
            else
            {
                message = CreateMessage<T>();
            }

            return message;
        }

        public static void Return( DataMessage message )
        {
            // Disposing before queuing releases the pooled lists held by list messages, leaving
            // their data null until a later Deserialize or Clone assigns a new one.
            var disposable = message as IDisposable;
            if ( disposable != null )
            {
                disposable.Dispose();
            }

            var queue = GetQueue( message.GetType() );
            queue.Enqueue( message );
        }

        private static Queue<DataMessage> GetQueue<T>()
            where T : DataMessage
        {
            return GetQueue( typeof( T ) );
        }

        private static Queue<DataMessage> GetQueue( Type type )
        {
            Queue<DataMessage> queue;
            if ( !_messages.TryGetValue( type, out queue ) )
            {
                queue = new Queue<DataMessage>();
                _messages.Add( type, queue );
            }

            return queue;
        }

        private static DataMessage CreateMessage( Type type )
        {
            // Needs a public parameterless constructor; Activator throws otherwise.
            return (DataMessage)Activator.CreateInstance( type );
        }

        private static T CreateMessage<T>() where T : DataMessage, new()
        {
            return Activator.CreateInstance<T>();
        }

        private static T CreatePlayerMessage<T>() where T : PlayerIdMessageBase, new()
        {
            return Activator.CreateInstance<T>();
        }
    }
}
