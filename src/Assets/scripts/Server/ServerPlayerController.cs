using Common;
using System.Collections.Generic;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Server side of a player. At a fixed rate it compares the points in the player's view with
    /// the last send and queues updates for the changes.
    /// </summary>
    public sealed class ServerPlayerController : PlayerControllerBase
    {
        /// <summary>
        /// the sleep time between each update that sends a point sync message.
        /// </summary>
        private float _frequency;

        /// <summary>
        /// the time after which the next point sync message is sent from the server
        /// </summary>
        private float _nextPointSend;

        /// <summary>
        /// list of the last points the client had in their view radius
        /// </summary>
        private List<IPoint> _lastPoints;

        /// <summary>
        /// list of the current points the client has in their view radius
        /// </summary>
        private List<IPoint> _currentPoints;

        /// <summary>
        /// How often the server is to send point data to the client
        /// </summary>
        [Header("Points")]
        [SerializeField]
        [Range(1f, 30f)]
        private float _pointsSendRate = 5f;

        /// <summary>
        /// Pre-allocates these buffers and collections so we don't have to create them at run-time. Finding
        /// the correct size for what you expect the server to be sending to clients is just about testing.
        /// </summary>
        [SerializeField]
        [Range(1, 500)]
        private int _pointListPreallocation = 250;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();

            // Sized up front so the lists do not grow during play.
            _lastPoints = new List<IPoint>(capacity: _pointListPreallocation);
            _currentPoints = new List<IPoint>(capacity: _pointListPreallocation);

            ListBufferPool.PreAllocate<IPoint>(_pointListPreallocation);
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            //NOTE: These must be assigned here not in Awake since this behaviour is pooled
            base.OnEnable();
            // For example, 5 sends per second gives 0.2 seconds between sends. The range keeps the
            // rate at 1 or more.
            _frequency = 1f / _pointsSendRate;
            // Set on enable because pooled instances are re-enabled. The first send comes one
            // period later.
            _nextPointSend = Time.timeSinceLevelLoad + _frequency;
        }

        /// <summary>
        /// Clears the lists
        /// </summary>
        private void OnDisable()
        {
            // A reused instance starts with no last points, so its first send includes every point
            // in view.
            _lastPoints.Clear();
            _currentPoints.Clear();
        }

        /// <inheritdoc />
        public override void Tick()
        {
            base.Tick();

            //only send point sync per player when they are connected
            if (!_player.connected)
                return;

            //only tick on this quicker than real frame rate update tick so the messages
            //can be packaged/buffered rather than instantly sent when a collision happens on the client for instance
            var currentTime = Time.timeSinceLevelLoad;
            if (currentTime < _nextPointSend)
                return;

            // Scheduled from the current time, so a late tick does not cause a burst of sends.
            _nextPointSend = currentTime + _frequency;

            _currentPoints.Clear();

            //get the current points within the view stored on the server
            var viewRect = _player.viewRect;
            var points = PointManager.instance.points;
            var count = points.Count;
            for (var i = 0; i < count; i++)
            {
                var point = points[i];
                if (!viewRect.Contains(point.position))
                    continue;

                _currentPoints.Add(point);
            }

            // Sized to the total point count, which bounds how many points can be in view.
            var changed = ListBufferPool.GetBuffer<IPoint>(count);

            // With no previous view, every point now in view counts as changed.
            if (_lastPoints.Count == 0)
            {
                changed.AddRange(_currentPoints);
            }
            else
            {
                _currentPoints.Except(_lastPoints, changed);
            }

            //assign the just created updated last points
            _lastPoints.Clear();
            // Replaced only after the comparison, which needs the previous contents.
            _lastPoints.AddRange(_currentPoints);

            var changedCount = changed.Count;
            if (changedCount > 0)
            {
                //send every changed point to the target client
                for (var i = 0; i < changedCount; i++)
                {
                    MessageHandler.AddPointUpdate(_player.playerId, changed[i]);
                }
            }

            // The buffer goes back to the pool on every send, even when it is empty.
            ListBufferPool.ReturnBuffer(changed);
        }
    }
}
