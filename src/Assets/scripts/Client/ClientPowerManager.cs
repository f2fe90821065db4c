/*
 * Spawns powers through the base manager, then gives each spawned power the sprite for its type.
 */
using Common;
using UnityEngine;

namespace Client {
	public sealed class ClientPowerManager : PowerManager {
		public override PowerComponent Spawn(PowerType type, Vector2 position) {
			var power = base.Spawn(type, position);
			// The cast throws if the spawned component is not a ClientPowerComponent.
			var clientPower = (ClientPowerComponent)power;
			clientPower.SetSprite(type);

			return power;
		}
	}
}
