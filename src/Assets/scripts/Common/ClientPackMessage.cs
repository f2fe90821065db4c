/*
 * Bundles several messages into one payload: one count byte, then each sub-message's own type byte
 * and fields back to back. Senders grow it through AddData, which merges list entries into an
 * existing message of the same type, or through AddMessage. Both refuse anything that would bring
 * the total to 1350 bytes or more. Serialize sorts sub-messages by type before writing them.
 * Deserialize peeks each type, maps it to a class and pulls a pooled instance. Dispose hands every
 * sub-message and the list back to their pools.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class ClientPackMessage : DataMessage, IDisposable
    {
        protected ClientPackMessage( MessageType type )
            : base( type )
        { }

        public ClientPackMessage()
            : base( MessageType.ClientPack )
        { }

        /// <summary>
        /// Reliable by default; subclasses can override the channel the pack reports.
        /// </summary>
        public virtual ChannelType channel { get { return ChannelType.Reliable; } }

        private List<DataMessage> _messages;
        /// <summary>
        /// Taken lazily from ListBufferPool on first access, including any access after Dispose has
        /// set it back to null.
        /// </summary>
        public List<DataMessage> messages
        {
            get
            {
                if ( _messages == null )
                {
                    _messages = ListBufferPool.GetBuffer<DataMessage>( 4 );
                }

                return _messages;
            }
        }

        public bool AddData<TMessage, TData>( TData data, int dataSize,
            MessageType messageType )
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            // The check uses the size after adding dataSize plus 3 bytes. With 1340 bytes already
            // in the pack, an 8-byte entry gives 1351 and is rejected.
            if ( ( GetTotalByteSize() + ( dataSize + 3 ) ) >= 1350 )
            {
                return false;
            }

            var messages = this.messages;
            // An existing message with the same type receives the entry and is cast to TMessage on
            // that basis; searching from the end finds the most recently added match.
            for ( int i = messages.Count - 1; i >= 0; --i )
            {
                var message = messages[i];
                if ( message.type != messageType )
                {
                    continue;
                }

                ( (TMessage)message ).data.Add( data );
                return true;
            }

            // Caps the number of sub-messages at 255 so the count fits the single byte that
            // Serialize writes.
            if ( messages.Count >= byte.MaxValue )
            {
                return false;
            }

            var newMessage = MessagePool.Get<TMessage>();
            newMessage.data = ListBufferPool.GetBuffer<TData>( 8 );
            newMessage.data.Add( data );
            messages.Add( newMessage );

            return true;
        }

        public bool AddMessage( PackedDataMessage msg )
        {
            if ( ( GetTotalByteSize() + msg.GetTotalByteSize() ) >= 1350 )
            {
                return false;
            }

            messages.Add( msg );
            return true;
        }

        protected override sealed int GetByteSize()
        {
            var messages = this.messages;
            // Starts at 1 for the count byte; GetTotalByteSize then adds the pack's own type byte.
            int size = 1;
            for ( int i = messages.Count - 1; i >= 0; --i )
            {
                size += messages[i].GetTotalByteSize();
            }

            return size;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            var messages = this.messages;
            byte count = (byte)messages.Count;
            s.Write( count );

            if ( count > 1 )
            {
                messages.Sort( MessageSort );
            }

            // Each sub-message starts at a tracked offset, and the cursor is then moved to that
            // offset plus its declared length. The layout therefore follows GetTotalByteSize
            // rather than wherever the sub-message's writes left the cursor.
            int index = s.currentIndex;
            for ( int i = 0; i < count; ++i )
            {
                var message = messages[i];

                int length = message.GetTotalByteSize();
                var buffer = message.PackSerialize( s );

                s.currentIndex = index;
                s.Write( buffer, index, length );

                index += length;
                s.currentIndex = index;
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            byte count = s.ReadByte();
            _messages = ListBufferPool.GetBuffer<DataMessage>( count );

            // PeekType reads at the cursor, so each sub-message's Deserialize must consume exactly
            // its GetTotalByteSize bytes for the next type to sit at index.
            int index = s.currentIndex;
            for ( int i = 0; i < count; ++i )
            {
                var type = s.PeekType();
                var actualType = ClientMessageTypeMapper.FromMessageType( type );

                var message = MessagePool.Get( actualType, s, index );
                _messages.Add( message );

                index += message.GetTotalByteSize();
            }
        }

        int MessageSort( DataMessage lhs, DataMessage rhs )
        {
            return lhs.type.CompareTo( rhs.type );
        }

        /// <summary>
        /// MessagePool.Return disposes sub-messages that implement IDisposable, which releases
        /// their pooled lists too.
        /// </summary>
        public virtual void Dispose()
        {
            var messages = this.messages;
            var count = messages.Count;

            for ( int i = 0; i < count; ++i )
            {
                MessagePool.Return( messages[i] );
            }

            ListBufferPool.ReturnBuffer( messages );
            _messages = null;
        }

        public override string ToString()
        {
            return "{ClientPackMessage: messages count == " + messages.Count +
                ", total byte size == " + GetTotalByteSize() + ", channel == " +
                channel + ", messages == " +
                messages.ToString( ( m => m.ToString() ) ) + "}";
        }
    }
}
