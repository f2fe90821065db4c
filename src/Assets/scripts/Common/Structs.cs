/*
 * Plain data carriers: one player's synced state with a timestamp, and a name-score pair.
 */
using UnityEngine;

namespace Common
{
    public struct PlayerUpdateData
    {
        public byte playerId;
        public Vector2 position;
        public Vector2 velocity;
        public ushort points;
        public byte rotation;
        public float timestamp;
    }

    public struct HighScorer
    {
        public string playerName;
        public ushort playerPoints;
    }
}
