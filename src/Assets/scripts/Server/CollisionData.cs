/*
 * Data record pairing a collision's direction with the other player and a timestamp.
 */
using Common;
using UnityEngine;

namespace Server
{
    public class CollisionData
    {
        public Vector2 direction = Vector2.zero;

        public IPlayer other;

        public float timestamp;
    }
}
