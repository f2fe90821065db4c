/*
 * Keeps the powers lying on the map in a dictionary keyed by exact position and recycles their
 * components through a pool. Spawn builds the effect with Powers.Create, gives it the duration,
 * takes a component from the pool at that position and files it. Update returns every power whose
 * lifeLeft has run out. Return removes the power by its component's current position before
 * pooling it.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Common
{
	public abstract class PowerManager : SingletonMonoBehaviour<PowerManager>
	{
		public static readonly PowerType[] powerTypes = (PowerType[])System.Enum.GetValues(typeof(PowerType));
		[SerializeField] GameObject _prefab;
		[SerializeField,Range(1,1000)] int _initialInstanceCount = 20;
		[SerializeField,Range(1f,60f),Tooltip("How long a power lasts once picked up.")] float _duration = 10f;
		PoolBase<PowerComponent> _pool;
		// The powers lying on the map, by position.
		protected Dictionary<Vector2, PowerComponent> _powers;
		public Dictionary<Vector2, PowerComponent> powers { get { return _powers; } }

		protected override void Awake()
		{
			base.Awake();
			_powers = new Dictionary<Vector2, PowerComponent>(new ExactVector2Comparer());
			_pool = new PoolBase<PowerComponent>(_prefab, gameObject, _initialInstanceCount);
		}

		protected virtual void Update()
		{
			// Expired powers are collected first and returned after the loop, because Return
			// removes entries from the dictionary being enumerated.
			var expired = ListBufferPool.GetBuffer<PowerComponent>(4);
			foreach (var power in _powers.Values)
			{
				if (power.power.lifeLeft <= 0)
				{
					expired.Add(power);
				}
			}
			for (var i = 0; i < expired.Count; i++)
			{
				Return(expired[i]);
			}
			ListBufferPool.ReturnBuffer(expired);
		}

		public static Vector2 GetRandomPosition()
		{
			// Picks a uniform point within a disc of radius 49.5 around the map center.
			return Constants.mapCenter + Random.insideUnitCircle * 49.5f;
		}

		public void Spawn()
		{
			Spawn(powerTypes[Random.Range(0, powerTypes.Length)], GetRandomPosition());
		}

		public virtual PowerComponent Spawn(PowerType type, Vector2 position)
		{
			var power = Powers.Create(type, position);
			power.Initialize(_duration);
			var component = _pool.Get(position);
			component.Initialize(power);
			// A power spawned at exactly the position of another replaces it in the dictionary.
			_powers[position] = component;
			return component;
		}

		public virtual void Return(PowerComponent power)
		{
			_powers.Remove(power.position);
			_pool.Return(power);
		}

		// Each spawn makes a new IPower and the powers UI may still show a finished one, so a finished power is not reused.
		public void Return(IPower power)
		{
		}
	}
}
