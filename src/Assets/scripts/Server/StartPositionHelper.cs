/*
 * Picks a start position by rejection sampling. Random points in a circle around mapCenter are
 * tried until one lies at least _minimumClearDistance from every current player. mapCenter is
 * returned when there are too few players or when no sample qualifies.
 */
using Common;
using UnityEngine;

namespace Server
{
    public sealed class StartPositionHelper : SingletonMonoBehaviour<StartPositionHelper>
    {
        [SerializeField, Range(1f, 998f)] private int _minimumPlayersForAnyCheck = 1;

        [SerializeField, Range(1f, 50f)] private float _minimumClearDistance = 4f;
        [SerializeField, Range(0f, 1f)] private float _mapRadiusFactor = 0.8f;
        [SerializeField] private int _maxSampleAttempts = 1000;

        public Vector2 GetStartPosition()
        {
            var players = ServerController.instance.players;
            if (players.Count < _minimumPlayersForAnyCheck)
            {
                return Constants.mapCenter;
            }

            // The radius is the mean of mapBounds.x and mapBounds.y scaled by _mapRadiusFactor; if
            // those summed to 100, the default 0.8 gives 40.
            float mapRadius = ((Constants.mapBounds.x + Constants.mapBounds.y) * 0.5f) * _mapRadiusFactor;
            float minDistSqr = _minimumClearDistance * _minimumClearDistance;

            Vector2 candidate = Vector2.zero;
            bool found = false;

            // The <= bound makes _maxSampleAttempts + 1 tries. Distances are compared squared, so
            // the default of 4 becomes 16 and no square root is taken.
            for (int attempt = 0; attempt <= _maxSampleAttempts; attempt++)
            {
                candidate = Constants.mapCenter + Random.insideUnitCircle * mapRadius;

                bool clear = true;
                foreach (var plKvp in players)
                {
                    var p = plKvp.Value;
                    float distSqr = (p.position - candidate).sqrMagnitude;
                    if (distSqr < minDistSqr)
                    {
                        clear = false;
                        break;
                    }
                }

                if (clear)
                {
                    found = true;
                    break;
                }
            }

            if (found)
                return candidate;

            // Fallback: just drop at center if we somehow failed
            return Constants.mapCenter;
        }
    }
}
