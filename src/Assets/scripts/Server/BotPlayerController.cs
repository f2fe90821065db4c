/*
 * Drives a server-side bot. Each tick it turns the bot toward a random target rotation and picks a
 * new target after a random delay. After death it waits a set number of seconds, tells the server
 * the bot left, and hands it back to BotPlayerManager's pool.
 */
using System.Collections.Generic;
using Common;
using MEC;
using UnityEngine;

namespace Server
{
    /// <inheritdoc />
    /// <seealso cref="T:Server.PlayerControllerBase" />
    /// <seealso cref="T:Common.ITickListener" />
    public sealed class BotPlayerController : PlayerControllerBase, ITickListener
    {
        [SerializeField, Range(1, 100)]
        private float _maxInputFrequency = 12;

        [SerializeField, Range(0, 100)]
        private float _minInputFrequency = 1f;
        
        [SerializeField, Range(1, 10)]
        private float _delayedBotDisconnect = 5;

        [SerializeField]
        private float _rotationSpeed = 5f;
        
        private float _nextInput;
        
        private float _targetRotation;

        /// <inheritdoc />
        /// <summary>
        ///     Tick this instance.
        /// </summary>
        public override void Tick()
        {
            base.Tick();

            if (_player.isDead)
            {
                return;
            }

            // The step is the remaining gap times deltaTime times _rotationSpeed, but never less
            // than 1. For example, at 100 heading to 200 with deltaTime 0.02 and speed 5, the step
            // is 10, so the rotation becomes 110. The value moves along the byte range without
            // wrapping around, and the cast truncates.
            _player.rotation = (byte) Mathf.MoveTowards(_player.rotation, _targetRotation, Mathf.Max(1f, Mathf.Abs(_targetRotation - _player.rotation) * Time.deltaTime * _rotationSpeed));

            float now = Time.timeSinceLevelLoad;
            if (now < _nextInput)
            {
                return;
            }

            // The next retarget comes after a random delay between the min and max settings, in
            // seconds. The new target is capped at 255 so it fits the byte rotation.
            _nextInput = now + Random.Range(_minInputFrequency, _maxInputFrequency);

            _targetRotation = Mathf.Min(255f, Random.Range(0f, 360f) * Constants.DegreeToRotation);
        }

        protected override void OnDeath()
        {
            Timing.RunCoroutine(DelayedDisconnect());
        }

        /// <summary>
        /// The server's disconnect handling runs before the player goes back to the pool.
        /// </summary>
        private IEnumerator<float> DelayedDisconnect()
        {
            yield return Timing.WaitForSeconds(_delayedBotDisconnect);
            
            _server.HandlePlayerBotDisconnect(_player);

            BotPlayerManager.instance.ReturnBot(_player);
        }
    }
}
