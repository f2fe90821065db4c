/*
 * Kills any living, active player whose collider enters this trigger, reporting the death as an
 * obstacle kill at the player's own position.
 */
using Common;
using UnityEngine;

namespace Server
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class Obstacle : MonoBehaviour
    {
        public Vector2 position
        {
            get { return transform.position; }
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!collider.CompareTag("Player"))
                return;

            IPlayer player = EntityManager.GetPlayer(collider);
            // Inactive or already dead players pass through without effect.
            if (player.isDead || !player.active)
                return;

            player.Eaten(player.position, EatenType.Obstacle);
        }
    }
}
