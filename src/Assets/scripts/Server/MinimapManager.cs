/*
 * Builds a coarse occupancy map of living players and sends it to players at a fixed interval.
 * Each due LateUpdate clears a bit array with one bit per map cell. Then, for every living player
 * inside the map bounds, it sets the bit for that player's cell. It copies the bits into a pooled
 * message and queues it for players. Nothing is sent while the player table is empty.
 */
using Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Server
{
    public sealed class MinimapManager : SingletonMonoBehaviour<MinimapManager>
    {
        private ServerController _server;
        private BitArray _cells;
        private float _nextSend;
        /// <summary>
        /// Seconds between sends, derived once in OnEnable from _sendRate; e.g. 0.5 gives 2
        /// seconds, and later edits to _sendRate have no effect until re-enable.
        /// </summary>
        private float _sendFrequency;

        [SerializeField]
        [Range(0.1f, 10f)]
        private float _sendRate = 0.5f;

        private void OnEnable()
        {
            _cells = new BitArray(Constants.mapCellsCount);
            _server = SingletonMonoBehaviour<ServerController>.instance;
            _sendFrequency = 1f / _sendRate;
        }

        private void LateUpdate()
        {
            Dictionary<byte, IPlayer> players = _server.players;
            // Returning here also keeps the send timer from advancing, so the first frame with
            // players sends straight away if the time is due.
            if (players.Count == 0)
                return;

            float now = Time.timeSinceLevelLoad;
            if (now < _nextSend)
                return;

            _nextSend = now + _sendFrequency;

            // Cleared every send, so the map only shows positions from this moment and nothing
            // from earlier sends.
            _cells.SetAll(false);
            int cellsCount = _cells.Length;

            foreach (IPlayer player in players.Values)
            {
                if (player.isDead)
                    continue;

                Vector2 playerPosition = player.position;
                if (!Constants.mapBounds.Contains(playerPosition))
                    continue;

                int index = GetIndex(playerPosition);
                // Any index the cell arithmetic produces outside the bit array is dropped rather
                // than written, so such a player is simply missing from the map.
                if (index < 0 || index >= cellsCount)
                    continue;

                _cells[index] = true;
            }

            MinimapUpdateMessage minimapMessage = MessagePool.Get<MinimapUpdateMessage>();
            // The bits go into the message's own cells array starting at 0, so that array must be
            // able to hold every cell bit.
            _cells.CopyTo(minimapMessage.cells, 0);

            MessageHandler.AddToPlayersMessage(minimapMessage, false);
        }

        private int GetIndex(Vector2 position)
        {
            // Offsets are taken from the map's top-left corner, and the x and y parts are cut into
            // steps of 3 units by integer division.
            Vector2 offset = position - Constants.mapTopLeft;
            int index = (int)offset.x / 3;
            index += (int)(offset.y - 3f) / 3 * Constants.mapRows;
            return Constants.mapCellsCount + index;
        }
    }
}
