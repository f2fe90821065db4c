/*
 * Timing and stacking shared by powers, measured with Time.timeSinceLevelLoad. After Initialize a
 * power lives 30 seconds, until OnPickUp switches it to its own active duration.
 */
using UnityEngine;
namespace Common
{
	public abstract class PowerBase : IPower
	{
		float _activeDuration;
		float _startTime;
		float _duration;
		int _stack;

		public float duration { get { return _duration; } }
		/// <summary>
		/// Goes negative once the time is spent; PlayerPowers.Update removes a power at zero or
		/// below.
		/// </summary>
		public float lifeLeft { get { return _duration - (Time.timeSinceLevelLoad - _startTime); } }
		public float startTime { get { return _startTime; } set { _startTime = value; } }
		public int stack { get { return _stack; } set { _stack = value; } }
		public abstract PowerType type { get; }

		void IPower.Initialize(float duration)
		{
			_stack = 1;
			_activeDuration = duration;
            _duration = 30f;
			_startTime = Time.timeSinceLevelLoad;
		}

		void IPower.RestartTime()
		{
			_startTime = Time.timeSinceLevelLoad;
		}

		void IPower.OnPickUp()
		{
			_duration = _activeDuration;
		}

		public abstract void Apply(IPlayer player);
		public abstract void Remove(IPlayer player);
	}
}
