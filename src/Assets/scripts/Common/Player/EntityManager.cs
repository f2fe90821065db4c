/*
 * Maps colliders to players in one static dictionary. Register overwrites any earlier owner of the
 * collider. Unregister removes the entry only while it still names the same player, so a late
 * unregister leaves a newer registration alone. GetPlayer returns null for unknown colliders.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Common
{
	// Finds the player that owns a collider (trigger contacts only give the collider).
	public static class EntityManager
	{
		static readonly Dictionary<Collider2D, IPlayer> _players = new Dictionary<Collider2D, IPlayer>();

		public static void Register(IPlayer player, Collider2D collider)
		{
			_players[collider] = player;
		}

		public static void Unregister(IPlayer player, Collider2D collider)
		{
			IPlayer registered;
			if (_players.TryGetValue(collider, out registered) && registered == player)
			{
				_players.Remove(collider);
			}
		}

		public static IPlayer GetPlayer(Collider2D collider)
		{
			IPlayer player;
			return _players.TryGetValue(collider, out player) ? player : null;
		}
	}
}
