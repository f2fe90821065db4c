/*
 * Packable message holding a fixed-size byte array for the minimap. The array is written and read
 * byte by byte with no length prefix, so sender and receiver must agree on its length.
 */
using UnityEngine;

namespace Common
{
    public sealed class MinimapUpdateMessage : PackedDataMessage
    {
        private const float _oneOverEight = 0.125f;

        public MinimapUpdateMessage()
            : base( MessageType.MinimapUpdate )
        { }

        /// <summary>
        /// The length is mapCellsCount/64 rounded up, times 8. With 1000 cells, 15.625 rounds to
        /// 16, giving 128 bytes, enough for one bit per cell.
        /// </summary>
        public readonly byte[] cells = 
            new byte[Mathf.CeilToInt( Constants.mapCellsCount * _oneOverEight * _oneOverEight ) * 8];

        protected override sealed int GetByteSize()
        {
            return cells.Length;
        }

        protected override sealed void Serialize( NetSerializer s )
        {
            for ( int length = cells.Length, i = 0; i < length; ++i )
            {
                s.Write( cells[i] );
            }
        }

        protected override sealed void Deserialize( NetDeserializer s )
        {
            for ( int length = cells.Length, i = 0; i < length; ++i )
            {
                cells[i] = s.ReadByte();
            }
        }

        public override sealed PackedDataMessage Clone()
        {
            // Returns this same instance rather than a pooled copy.
            return this;
        }
    }
}
