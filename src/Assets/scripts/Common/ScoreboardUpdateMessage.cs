/*
 * Packable scoreboard: a player count byte followed by an id byte and two-byte points for each
 * entry. Serialize and Deserialize loop over playerCount while GetByteSize counts items, so
 * playerCount must equal items.Count for the packed layout to line up.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public sealed class ScoreboardUpdateMessage : PackedDataMessage, IDisposable
    {
        public ScoreboardUpdateMessage()
            : base( MessageType.ScoreboardUpdate )
        { }

        private const int bytesPerItem = 3;

        public List<ScoreboardItem> items { get; set; }

        public byte playerCount { get; set; }

        protected override sealed int GetByteSize()
        {
            // 1 count byte plus 3 per entry, so 4 entries give 13, or 14 with the tag.
            return 1 + ( items.Count * bytesPerItem );
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            s.Write( playerCount );

            // Reads items up to playerCount, so items must hold at least that many entries.
            for( int i = 0; i < playerCount; ++i )
            {
                s.Write( items[i].playerId );
                s.Write( items[i].points );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            playerCount = s.ReadByte();
            items = ListBufferPool.GetBuffer<ScoreboardItem>( playerCount );

            for( int i = 0; i < playerCount; ++i )
            {
                items.Add( new ScoreboardItem( s.ReadByte(), s.ReadHalf() ) );
            }
        }

        public void Dispose()
        {
            ListBufferPool.ReturnBuffer( items );
            items = null;
        }

        public override sealed PackedDataMessage Clone()
        {
            var clone = MessagePool.Get<ScoreboardUpdateMessage>();
            // The entries are copied into a fresh pooled list, and playerCount is carried over.
            clone.items = ListBufferPool.GetBuffer<ScoreboardItem>( items.Count );
            clone.items.AddRange( items );
            clone.playerCount = playerCount;

            return clone;
        }
    }
}
