/*
 * Server-side point spawning and removal built on PointManager. It seeds the field with clusters
 * of basic points on enable, scatters a given point total as death or trail objects, and respawns
 * basic points after a delay once they are returned. Each point that base Spawn creates is also
 * registered with AIManager when an instance exists. Return removes the point from AIManager, the
 * _points list and the pool, in that order. Death and trail spawning share GetPointsCount, which
 * sets how many points each object carries, and GetPointType, which picks each object's size from
 * the points still to be placed.
 */
using System;
using System.Collections.Generic;
using Common;
using MEC;
using Server.AI;
using UnityEngine;

namespace Server
{
    public sealed class ServerPointManager : PointManager
    {
		[Header("Initialization")]
        [SerializeField, Range(1, 99)] private int _minPointsPerCluster = 3;
        [SerializeField, Range(2, 100)] private int _maxPointsPerCluster = 6;
        [SerializeField, Range(1f, 10f)] private float _maxClusterRadius = 5f;

		[Header("Points")]
        [SerializeField, Range(1, 65535)] private ushort _basicPointMin = 1;
        [SerializeField, Range(2, 65535)] private ushort _basicPointMax = 10;

		[SerializeField, Range(0, 5)] private float _trailPointsDistance = 3f;
		[SerializeField, Range(0.1f, 0.9f)] private float _trailRandomRadius = 0.5f;

		[SerializeField, Range(0, 5)] private float _deathPointMinRadius = 1f;
		[SerializeField, Range(1, 10)] private float _deathPointMaxRadius = 3f;

		[SerializeField, Range(1, 254)] private float _respawnTimeInSeconds = 120;

		[Space]
        [SerializeField] private PointSetup[] _pointSetup = new PointSetup[1];

        protected override PointSetup[] pointSetup { get { return _pointSetup; } }

        protected override void OnEnable()
        {
            base.OnEnable();

            InitPoints();
        }

        private void InitPoints()
        {
            //Spawn points around a random point in the field
            int spawnedPoints = 0;
            while(spawnedPoints < _maxStartPoints)
            {
                // insideUnitCircle has length at most 1, so the cluster centre lands within 49.5
                // units of mapCenter; the random scale only limits how far out it can reach.
                var startPos = Constants.mapCenter + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(_maxClusterRadius, 49.5f);

                // The int overload of Random.Range excludes its maximum, so with the defaults of 3
                // and 6 a cluster holds 3 to 5 points.
                int pointsToSpawn = UnityEngine.Random.Range(_minPointsPerCluster, _maxPointsPerCluster);

                for (int p = 0; p < pointsToSpawn; p++)
                {
                    // Pre-incrementing stops mid-cluster, so exactly _maxStartPoints points are
                    // spawned: with a limit of 10 and 9 already placed, a cluster of 4 spawns one
                    // more and then returns. A limit of zero or less spawns nothing.
                    if ((++spawnedPoints) > _maxStartPoints)
                        return;

                    SpawnBasicPoint(startPos + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0, _maxClusterRadius));
                }
            }
        }

        public override void SpawnBasicPoint(Vector2 pos)
        {
            // The ushort bounds convert to int, so the int overload applies and the maximum is
            // excluded: the defaults give 1 to 9 points.
            ushort points = (ushort) UnityEngine.Random.Range(_basicPointMin, _basicPointMax);

            Spawn(PointType.Basic, pos, points);
        }

        public override void SpawnDeathPoint(PointType pointType, Vector2 pos, ushort points)
        {
            Spawn(pointType, pos, points);
        }

        public override IPoint Spawn(PointType type, Vector2 position, ushort points)
        {
            // base.Spawn can return null; in that case nothing is registered with the AI and null
            // is passed on.
            var point = base.Spawn(type, position, points);
            if (point != null)
            {
                //Send to AI Manager
                AIManager aiManager = AIManager.instance;
                if (aiManager != null)
                    aiManager.Add(point);
            }

            return point;
        }

        public override void SpawnDeathPoints(Vector2 position, int points)
        {
            // pointsPerPoint stays fixed for the whole loop, while GetPointType receives the
            // shrinking remainder, so earlier objects get larger types. With 1000 points each
            // object carries 200, and the types run DeathLarge for 1000, 800 and 600, DeathMedium
            // for 400 and DeathSmall for 200: five objects in all.
            ushort pointsPerPoint = GetPointsCount(points);

            while (points > 0)
            {
                var shiftedPos = position + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(_deathPointMinRadius, _deathPointMaxRadius);

                // A sample outside mapBounds consumes no points. The base position is pulled
                // toward mapCenter and the loop samples again, repeating until a sample lands
                // inside.
                if (!Constants.mapBounds.Contains(shiftedPos))
                {
                    //Shift towards middle
                    position = position + (Constants.mapCenter - position).normalized * UnityEngine.Random.Range(1, _trailRandomRadius);
                }
                else
                {
                    Spawn(GetPointType(points), shiftedPos, pointsPerPoint);

                    points -= pointsPerPoint;
                }
            }
        }

        public override void SpawnTrailPoints(Vector2 position, Vector2 forward, int points)
        {
            ushort pointsPerPoint = GetPointsCount(points);

            while (points > 0)
            {
                // The base position stays fixed between iterations, so every trail object lands
                // about _trailPointsDistance behind along -forward, jittered by up to
                // _trailRandomRadius. It moves only when a sample falls outside mapBounds.
                var delta = (-forward * _trailPointsDistance) + (UnityEngine.Random.insideUnitCircle * _trailRandomRadius);
                var posToSpawn = position + delta;
                if (!Constants.mapBounds.Contains(posToSpawn))
                {
                    //Shift towards middle
                    position = position + (Constants.mapCenter - position).normalized * UnityEngine.Random.Range(1, _trailRandomRadius);
                }
                else
                {
                    Spawn(GetPointType(points), posToSpawn, pointsPerPoint);

                    points -= pointsPerPoint;
                }
            }
        }

        public override void Return(IPoint point)
        {
            if (point == null)
                return;

            if (point.type == PointType.Basic)
            {
                // Only Basic points respawn; the coroutine is given the point's position now,
                // before ReturnToPool hands the object back.
                Timing.RunCoroutine(RespawnPoint(point.position, _respawnTimeInSeconds));
            }

            //Remove from AI
            AIManager aiManager = AIManager.instance;
            if (aiManager != null)
                aiManager.Remove(point);

            _points.Remove(point);
            ReturnToPool(point);
        }

        /// <summary>
        /// The position argument is ignored, so both overloads behave the same.
        /// </summary>
        public override void Return(IPoint point, Vector2 position) => Return(point);

        /// <summary>
        /// Vector2.Equals compares components exactly, unlike Unity's approximate == operator, so
        /// only a point at identical coordinates matches.
        /// </summary>
        public override bool GetPointAtExact(Vector2 pos) => _points.Exists(p => p.position.Equals(pos));

        /// <summary>
        /// Picks a divisor by tier, divides the pool by it with integer division and clamps the
        /// result into ushort range. A pool of 100 gives divisor 1 (one object of 100), 1000 gives
        /// 5 (200 each) and 40000 gives 25 (1600 each). Any positive pool yields at least 1, so the
        /// spawn loops always progress.
        /// </summary>
        private ushort GetPointsCount(int pointsPool)
        {
            int pointCount = 1;
            if (pointsPool > 30000)
                pointCount = 25;
            else if (pointsPool > 20000)
                pointCount = 20;
            else if (pointsPool > 15000)
                pointCount = 15;
            else if (pointsPool > 10000)
                pointCount = 12;
            else if (pointsPool > 6000)
                pointCount = 9;
            else if (pointsPool > 2000)
                pointCount = 7;
            else if (pointsPool > 500)
                pointCount = 5;
            else if (pointsPool > 120)
                pointCount = 2;

            return (ushort) Mathf.Clamp(Mathf.FloorToInt(pointsPool / pointCount), 0, ushort.MaxValue);
        }

        /// <summary>
        /// Each threshold is an exclusive upper bound: 64 is DeathBasic, 65 is DeathTiny, and
        /// anything from 1005 up is DeathHuge.
        /// </summary>
        private PointType GetPointType(int points)
        {
            if (points < 65)
                return PointType.DeathBasic;
            else if (points < 150)
                return PointType.DeathTiny;
            else if (points < 250)
                return PointType.DeathSmall;
            else if (points < 450)
                return PointType.DeathMedium;
            else if (points < 1005)
                return PointType.DeathLarge;

            return PointType.DeathHuge;
        }
    }
}
