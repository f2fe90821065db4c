/*
 * Periodically broadcasts a ranking of living players and tracks the best score seen so far. On
 * each due Update it gathers non-dead players from the server's player table and sorts them with
 * _comparer. The first sorted player can replace the stored high scorer, which sends a high-score
 * message to everyone. The first _maxPlayers entries are then copied into the reusable _scoreboard
 * array and sent to players as one scoreboard message. OnEnable must run before Update, since it
 * sizes the array and caches the server.
 */
using Server;
using UnityEngine;

namespace Common
{
    public sealed class ScoreboardManager : SingletonMonoBehaviour<ScoreboardManager>
    {
        /// <summary>
        /// Sized once in OnEnable from _maxPlayers and overwritten from index 0 on each send, so
        /// entries past the current player count keep values from earlier sends.
        /// </summary>
        private ScoreboardItem[] _scoreboard;
        /// <summary>
        /// Only ever raised, never lowered: a player who dies or leaves keeps the record until
        /// someone alive scores strictly more.
        /// </summary>
        private HighScorer _highestScorer;
        /// <summary>
        /// Level time at which the next scoreboard may be built. It starts at 0, so the first
        /// Update after load sends right away.
        /// </summary>
        private float _nextSend;
        private ServerController _server;

        private readonly PlayerPointsComparer _comparer = new PlayerPointsComparer();

        [SerializeField]
        [Range(0.1f, 20f)]
        private float _sendRate = 1f;

        [SerializeField]
        [Range(3, 20)]
        private byte _maxPlayers = 10;

        public HighScorer highestScorer
        {
            get { return _highestScorer; }
        }

        private void OnEnable()
        {
            // Changing _maxPlayers after enabling won't resize this array; the cap at the copy
            // loop below relies on the two matching.
            _scoreboard = new ScoreboardItem[_maxPlayers];
            _server = SingletonMonoBehaviour<ServerController>.instance;
        }

        private void Update()
        {
            float now = Time.timeSinceLevelLoad;
            if (now < _nextSend)
                return;

            // Interval is the inverse of the rate, e.g. _sendRate 1 gives one send per second and
            // 0.1 gives one every 10 seconds.
            _nextSend = now + (1f / _sendRate);

            var players = _server.players;
            var alivePlayers = ListBufferPool.GetBuffer<IPlayer>(players.Count);
            foreach (IPlayer player in players.Values)
            {
                if (!player.isDead)
                    alivePlayers.Add(player);
            }

            // With nobody alive, neither the high score nor the scoreboard is sent, so clients
            // keep their last values.
            if (alivePlayers.Count == 0)
                return;

            alivePlayers.Sort(_comparer);

            // The comparer decides the order; whichever player it puts first is treated as the
            // leader.
            IPlayer top = alivePlayers[0];
            // Strictly greater, so a tie with the current record doesn't replace the stored name
            // or resend.
            if (top.points > _highestScorer.playerPoints)
            {
                _highestScorer = new HighScorer
                {
                    playerName = top.playerName,
                    playerPoints = top.points
                };

                HighestScoreUpdateMessage highscoreUpdate = MessagePool.Get<HighestScoreUpdateMessage>();
                highscoreUpdate.playerName = _highestScorer.playerName;
                highscoreUpdate.playerPoints = _highestScorer.playerPoints;

                MessageHandler.AddToAllMessage(highscoreUpdate, false);
            }

            // E.g. 15 alive with _maxPlayers 10 sends 10 entries; 4 alive sends 4. This keeps
            // writes inside _scoreboard and lets the byte cast below hold the count.
            int maxPossibleScores = Mathf.Min(alivePlayers.Count, _maxPlayers);
            var items = ListBufferPool.GetBuffer<ScoreboardItem>(maxPossibleScores);
            for (int i = 0; i < maxPossibleScores; i++)
            {
                _scoreboard[i] = new ScoreboardItem(alivePlayers[i].playerId, alivePlayers[i].points);
                items.Add(_scoreboard[i]);
            }

            ScoreboardUpdateMessage scoreboardUpdate = MessagePool.Get<ScoreboardUpdateMessage>();
            scoreboardUpdate.items = items;
            scoreboardUpdate.playerCount = (byte)maxPossibleScores;

            MessageHandler.AddToPlayersMessage(scoreboardUpdate, false);
        }
    }
}
