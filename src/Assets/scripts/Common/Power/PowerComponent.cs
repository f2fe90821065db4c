/*
 * A pooled pickup wrapping one IPower. On pickup, the power switches to its active duration before
 * PlayerPowers stacks or stores it, and then the pickup returns to PowerManager.
 */
using UnityEngine;
namespace Common
{
	public abstract class PowerComponent : PooledBase
	{
		IPower _power;

		public IPower power
		{
			get { return _power; }
		}

		public PowerType type
		{
			get { return _power.type; }
		}

		public void Initialize(IPower power)
		{
			_power = power;
		}

		public void SetLifeLeft(float lifeLeft)
		{
			_power.startTime = Time.timeSinceLevelLoad - (_power.duration - lifeLeft);
		}

		public void OnPickUp(IPlayer player)
		{
			_power.OnPickUp();
			player.powers.AddPower(_power);
			PowerManager.instance.Return(this);
		}

		public override void PoolReset()
		{
            _power = null;
		}
	}
}
