/*
 * Server-side power pickup. After a delay that restarts on each enable, trigger contact from an
 * active, living object tagged Player broadcasts a PowerEatenMessage with the power's position to
 * all clients, then applies the pickup through OnPickUp.
 */
using Common;
using UnityEngine;

namespace Server
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class ServerPowerComponent : PowerComponent
    {
        [SerializeField] private float _startDelay = 1f;
        private float _startTime = 0f;

        private void OnEnable()
        {
            _startTime = Time.timeSinceLevelLoad + _startDelay;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (Time.timeSinceLevelLoad < _startTime) return;
            if (!other.CompareTag("Player") || !active) return;

            var player = EntityManager.GetPlayer(other);
            if (player.isDead || !player.active) return;

            var msg = MessagePool.Get<PowerEatenMessage>(player.playerId);
            msg.position = position;
            MessageHandler.AddToAllMessage(msg, false);

            OnPickUp(player);
        }
    }
}
