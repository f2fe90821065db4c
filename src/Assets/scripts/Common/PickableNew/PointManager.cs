/*
 * Base for the point spawner: a singleton that owns one pool per point type and a list of spawned
 * points. OnEnable builds the pools from the subclass's pointSetup, sizing the Basic pool by
 * _maxStartPoints and every other pool by _initialDeathPointsInstanceCount. A repeated type makes
 * Dictionary.Add throw. Spawn, Get and ReturnToPool route points by type, and subclasses implement
 * the abstract spawn and return calls.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
namespace Common
{
	public abstract class PointManager : SingletonMonoBehaviour<PointManager>
	{
		[Header("Common"),SerializeField,Range(500f,10000f)] protected int _maxStartPoints = 1000;
		[SerializeField,Range(0.01f,1f),Tooltip("If a point is found to be within this distance, the iterator breaks out of the loop and assumes that the found point is \"near enough\".")]
		protected float _pointDistanceThreshold = 0.05f;
		[SerializeField,Range(10f,10000f)] protected int _initialDeathPointsInstanceCount = 200;
		protected IDictionary<PointType, PointPool> _pools;
		protected List<IPoint> _points;
		public List<IPoint> points { get { return _points; } }
		
		protected abstract PointSetup[] pointSetup { get; }

		protected virtual void OnEnable()
		{
			_pools = new Dictionary<PointType, PointPool>(new PointTypeComparer());
			for (var i = 0; i < pointSetup.Length; i++)
			{
				var pointDesc = pointSetup[i];
				_pools.Add(pointDesc.pointType, new PointPool(pointDesc.prefab, gameObject, pointDesc.pointType == PointType.Basic ? _maxStartPoints : _initialDeathPointsInstanceCount));
			}
			_points = new List<IPoint>(_maxStartPoints);
		}

		/// <summary>
		/// MEC coroutine that waits respawnTime seconds, then spawns a basic point at the same
		/// position.
		/// </summary>
		protected IEnumerator<float> RespawnPoint(Vector2 pos, float respawnTime)
		{
			yield return Timing.WaitForSeconds(respawnTime);
			SpawnBasicPoint(pos);
		}

		protected void ReturnToPool(IPoint point)
		{
			// A type with no pool is logged and skipped, so the point goes back to no pool.
			var pool = _pools.GetValueOrDefault(point.type, null);
			if (pool == null)
			{
				Helpers.DebugError(ToString(), " missing a pool for points of type == ", point.type.ToString());
				return;
			}
			pool.Return(point);
		}

		protected IPoint Get(PointType pointType, Vector2 position)
		{
			var pool = _pools.GetValueOrDefault(pointType, null);
			if (pool == null)
			{
				Helpers.DebugError(ToString(), " missing a pool for points of type == ", pointType.ToString());
				return null;
			}
			return pool.Get(position);
		}
		
		public abstract void Return(IPoint point);
		public abstract void Return(IPoint point, Vector2 position);
		public abstract void SpawnTrailPoints(Vector2 position, Vector2 forward, int points);
		public abstract void SpawnDeathPoints(Vector2 position, int points);
		public abstract void SpawnDeathPoint(PointType pointType, Vector2 pos, ushort points);
		public abstract void SpawnBasicPoint(Vector2 pos);
		public abstract bool GetPointAtExact(Vector2 pos);

		public virtual IPoint Spawn(PointType type, Vector2 position, ushort points)
		{
			// Positions outside the map bounds spawn nothing and return null. Otherwise the pooled
			// point gets its value and joins _points, the list exposed by the points property.
			if(!Constants.mapBounds.Contains(position)) 
			{
				return null;
			}
			var spawn = Get(type, position);
			spawn.points = points;
			_points.Add(spawn);
			return spawn;
		}
	}
}
