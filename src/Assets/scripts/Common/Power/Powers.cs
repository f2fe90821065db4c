/*
 * Builds the power object for a PowerType and defines what each power does to a player. Most
 * powers set one knob on player.powers in Apply and set it back to 0 or false in Remove. Teleport
 * acts only on the server. Random applies another type's effect, picked from its position. Ghost
 * sets two flags.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Common
{
	// One power per PowerType. Apply sets PlayerPowers' knobs; setting a factor knob to 0 resets it.
	public static class Powers
	{
		// The position is where the power lies; Random takes its effect from it.
		public static IPower Create(PowerType type, Vector2 position = default(Vector2))
		{
			// Any value without its own case, Ghost included, gets a GhostPower.
			switch (type)
			{
				case PowerType.SpeedUp: return new SpeedUpPower();
				case PowerType.SpeedDown: return new SpeedDownPower();
				case PowerType.SizeUp: return new SizeUpPower();
				case PowerType.SizeDown: return new SizeDownPower();
				case PowerType.PointBoost: return new PointBoostPower();
				case PowerType.PointSlow: return new PointSlowPower();
				case PowerType.Drunk: return new DrunkPower();
				case PowerType.Invulnerability: return new InvulnerabilityPower();
				case PowerType.Invisibility: return new InvisibilityPower();
				case PowerType.Spinning: return new SpinningPower();
				case PowerType.ReverseControls: return new ReverseControlsPower();
				case PowerType.Teleport: return new TeleportPower();
				// Only Random reads the position; the other cases ignore it.
				case PowerType.Random: return new RandomPower(position);
				default: return new GhostPower();
			}
		}
	}

	public sealed class SpeedUpPower : PowerBase
	{
		public override PowerType type { get { return PowerType.SpeedUp; } }
		public override void Apply(IPlayer player) { player.powers.speedUp = 1.5f; }
		public override void Remove(IPlayer player) { player.powers.speedUp = 0f; }
	}

	public sealed class SpeedDownPower : PowerBase
	{
		public override PowerType type { get { return PowerType.SpeedDown; } }
		/// <summary>
		/// The down powers use 0.5 and the up powers 1.5 or 2, each in its own knob rather than one
		/// shared value.
		/// </summary>
		public override void Apply(IPlayer player) { player.powers.speedDown = 0.5f; }
		public override void Remove(IPlayer player) { player.powers.speedDown = 0f; }
	}

	public sealed class SizeUpPower : PowerBase
	{
		public override PowerType type { get { return PowerType.SizeUp; } }
		public override void Apply(IPlayer player) { player.powers.sizeUp = 1.5f; }
		public override void Remove(IPlayer player) { player.powers.sizeUp = 0f; }
	}

	public sealed class SizeDownPower : PowerBase
	{
		public override PowerType type { get { return PowerType.SizeDown; } }
		public override void Apply(IPlayer player) { player.powers.sizeDown = 0.5f; }
		public override void Remove(IPlayer player) { player.powers.sizeDown = 0f; }
	}

	public sealed class PointBoostPower : PowerBase
	{
		public override PowerType type { get { return PowerType.PointBoost; } }
		public override void Apply(IPlayer player) { player.powers.pointFactorUp = 2f; }
		public override void Remove(IPlayer player) { player.powers.pointFactorUp = 0f; }
	}

	public sealed class PointSlowPower : PowerBase
	{
		public override PowerType type { get { return PowerType.PointSlow; } }
		public override void Apply(IPlayer player) { player.powers.pointFactorDown = 0.5f; }
		public override void Remove(IPlayer player) { player.powers.pointFactorDown = 0f; }
	}

	public sealed class DrunkPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Drunk; } }
		public override void Apply(IPlayer player) { player.powers.drunk = true; }
		public override void Remove(IPlayer player) { player.powers.drunk = false; }
	}

	public sealed class InvulnerabilityPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Invulnerability; } }
		public override void Apply(IPlayer player) { player.powers.invulnerable = true; }
		public override void Remove(IPlayer player) { player.powers.invulnerable = false; }
	}

	public sealed class InvisibilityPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Invisibility; } }
		public override void Apply(IPlayer player) { player.powers.invisible = true; }
		public override void Remove(IPlayer player) { player.powers.invisible = false; }
	}

	public sealed class SpinningPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Spinning; } }
		public override void Apply(IPlayer player) { player.powers.spinning = true; }
		public override void Remove(IPlayer player) { player.powers.spinning = false; }
	}

	public sealed class ReverseControlsPower : PowerBase
	{
		public override PowerType type { get { return PowerType.ReverseControls; } }
		public override void Apply(IPlayer player) { player.powers.reverseControls = true; }
		public override void Remove(IPlayer player) { player.powers.reverseControls = false; }
	}

	// The server moves the player; clients follow its position updates.
	public sealed class TeleportPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Teleport; } }
		public override void Apply(IPlayer player)
		{
			// On a client Apply does nothing, and Remove is empty on both sides because a warp is
			// not undone.
			if (Helpers.isServer)
			{
				// Moves the player to a random point within 49.5 of the map center, taken from
				// PowerManager.GetRandomPosition.
				player.sync.Warp(PowerManager.GetRandomPosition());
			}
		}
		public override void Remove(IPlayer player) { }
	}

	// The effect of another power, chosen by the power's random position as clients receive it (half floats), so the server
	// and every client choose the same; a stacked Random repeats the player's current choice, so one Remove undoes it.
	public sealed class RandomPower : PowerBase
	{
		/// <summary>
		/// Static, so shared by every RandomPower. It holds the effect each player got from its
		/// first active Random, until the first Remove clears it.
		/// </summary>
		static readonly Dictionary<IPlayer, PowerType> _effects = new Dictionary<IPlayer, PowerType>();
		readonly PowerType _effect;
		public RandomPower(Vector2 position)
		{
			// FloatToHalf yields a ushort, so the arithmetic is done in int. The remainder runs
			// from 0 to powerTypes.Length - 2; for example, position (0, 0) gives 0.
			var effect = (PowerType)((Mathf.FloatToHalf(position.x) * 31 + Mathf.FloatToHalf(position.y)) % (PowerManager.powerTypes.Length - 1));
			// A remainder below Random is used as is, and one at or above Random is moved up by
			// one, so Random never picks itself.
			_effect = effect < PowerType.Random ? effect : effect + 1;
		}
		public override PowerType type { get { return PowerType.Random; } }
		public override void Apply(IPlayer player)
		{
			PowerType effect;
			// A player already under a Random keeps the earlier effect, so a stacked Random
			// reapplies that effect instead of adding a second one.
			if (!_effects.TryGetValue(player, out effect))
			{
				effect = _effect;
				_effects.Add(player, effect);
			}
			// A new power of the chosen type does the work. Remove can do the same because none of
			// the Remove methods above depend on instance state.
			Powers.Create(effect).Apply(player);
		}
		public override void Remove(IPlayer player)
		{
			PowerType effect;
			// Without an entry nothing happens, so a second Remove for the same player does
			// nothing.
			if (_effects.TryGetValue(player, out effect))
			{
				_effects.Remove(player);
				Powers.Create(effect).Remove(player);
			}
		}
	}

	// Passes through players unseen: invisible and invulnerable.
	public sealed class GhostPower : PowerBase
	{
		public override PowerType type { get { return PowerType.Ghost; } }
		public override void Apply(IPlayer player)
		{
			// Ghost sets the same two flags that Invisibility and Invulnerability set, and its
			// Remove clears both.
			player.powers.invisible = true;
			player.powers.invulnerable = true;
		}
		public override void Remove(IPlayer player)
		{
			player.powers.invisible = false;
			player.powers.invulnerable = false;
		}
	}
}
