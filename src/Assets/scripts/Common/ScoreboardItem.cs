/*
 * Value pair of a byte player id and a ushort point total for a scoreboard entry.
 */
namespace Common
{
    public struct ScoreboardItem
    {
        public byte playerId;
        public ushort points;
        
        public ScoreboardItem(byte playerId, ushort points)
        {
            this.playerId = playerId;
            this.points = points;
        }
    }
}
