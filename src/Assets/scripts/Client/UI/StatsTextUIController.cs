/*
 * Throttled HUD text. Tick is driven every frame by a parent tick loop; once a local player
 * exists, it rewrites the bottom-left level and alive-count line at most once per 1/_updateRate
 * seconds. UpdateHighestScorer sets the top-left line whenever it is called, and it fires
 * highest-scorer feedback when the local player newly takes the lead. ResetStatsUI blanks both
 * texts and forgets the last leader, so the next leader counts as new.
 */
using TMPro;
using UnityEngine;

using Common;

namespace Client
{
    public sealed class StatsTextUIController :
        SingletonMonoBehaviour<StatsTextUIController>, ITickListener
    {
        /// <summary>
        /// Updates per second, so 0.5 gives one refresh every 2 seconds.
        /// </summary>
        [SerializeField, Range(0.01f, 2f)]
        private float _updateRate = 0.5f;

        [SerializeField]
        private TextMeshProUGUI _topLeftText;

        [SerializeField]
        private TextMeshProUGUI _botLeftText;

        private ClientController _client;

        private float _nextUpdate;

        private string _lastHighestScorer = string.Empty;

        private void OnEnable()
        {
            _client = ClientController.instance;
        }

        public void Tick()
        {
            float currTime = Time.timeSinceLevelLoad;
            if ( currTime < _nextUpdate )
            {
                return;
            }

            IPlayer localPlayer = _client.localPlayer;
            if ( localPlayer == null )
            {
                return;
            }
            // The deadline only moves forward once a local player exists, so the first refresh
            // happens on the first Tick after one appears.
            _nextUpdate = currTime + 1f / _updateRate;


            // text update
            _botLeftText.text = "Level: " + localPlayer.level + "\n" +
                    _client.players.Count + " pacemen alive";
        }

        public void UpdateHighestScorer( string name, ushort points )
        {
            _topLeftText.text = "Highest Scorer: " + name + "  " + points;

            // Feedback fires only when the leader's name changes, so repeated updates with the
            // same leader show it once.
            if ( !_lastHighestScorer.Equals( name ) )
            {
                var localPlayer = _client.localPlayer;
                if ( localPlayer != null && name.Equals( localPlayer.playerName ) )
                {
                    GameFeedbackUI.ShowHighestScorer();
                }

                _lastHighestScorer = name;
            }
        }

        public void ResetStatsUI()
        {
            _topLeftText.text = string.Empty;
            _botLeftText.text = string.Empty;
            _lastHighestScorer = string.Empty;
        }
    }
}
