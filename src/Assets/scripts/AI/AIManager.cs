/*
 * Divides the map bounds into a square grid of regions, each holding a smaller grid of positions.
 * Every _scoreFrequency seconds these positions are rescored by summing three scorers. AI bots are
 * kept up to _botCount by taking one from a pool every _spawnFrequency seconds and handing it to
 * ServerController. Points and powers are filed into regions by position through Add and Remove,
 * so each Remove must see the position its Add saw. Start reads ServerController.instance and the
 * scene's Obstacle objects, so both must exist by then.
 */
using System.Collections.Generic;
using Apex.AI;
using Common;
using UnityEngine;

namespace Server.AI
{
	public sealed class AIManager : SingletonMonoBehaviour<AIManager>
	{
		[Header("Bots")]
		[SerializeField]
		private GameObject _prefab;
		[SerializeField, Range(0, 254)]
		private int _botCount = 20;
		[SerializeField, Range(0.1f, 10f)]
		private float _spawnFrequency = 1f;

		[Header("Regions")]
		[SerializeField, Range(1, 50)]
		private int _regionsPerSide = 10;
		[SerializeField, Range(1, 20)]
		private int _positionsPerRegionSide = 4;
		[SerializeField, Range(0.1f, 10f)]
		private float _scoreFrequency = 1f;

		public LayerMask obstaclesLayer;
		public LayerMask playersLayer;

		private readonly OptionScorerBase<ScoredPosition>[] _scorers =
		{
			new ManagerObstacleDistanceScorer(), new PointDistanceScorer(), new PowerDistanceScorer()
		};

		private AIManagerContext _context;
		private ServerController _server;
		private PlayerPool _pool;
		private Vector2 _regionSize;
		private int _liveBots;
		private float _nextSpawn;
		private float _nextScore;

		public AIRegion[] regions
		{
			get;
			private set;
		}
		public float halfAverageRegionSize
		{
			get;
			private set;
		}
		public Obstacle[] obstacles
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();

			// A mask of 0 means none was set, so it falls back to the named layers Scenes puts
			// obstacles and players on.
			if (obstaclesLayer == 0)
			{
				obstaclesLayer = LayerMask.GetMask("Obstacles");
			}

			if (playersLayer == 0)
			{
				playersLayer = LayerMask.GetMask("Players");
			}

			var bounds = Constants.mapBounds;
			// With bounds 100 by 100 and 10 regions per side, each region is 10 by 10 and
			// halfAverageRegionSize is (10 + 10) * 0.25 = 5.
			_regionSize = bounds.size / _regionsPerSide;
			halfAverageRegionSize = (_regionSize.x + _regionSize.y) * 0.25f;
			regions = new AIRegion[_regionsPerSide * _regionsPerSide];

			for (var i = 0; i < regions.Length; i++)
			{
				// Regions are row-major: with 10 per side, i = 23 is column 3, row 2, so with
				// 10-unit regions its corner is (xMin + 30, yMin + 20).
				var min = new Vector2(bounds.xMin + i % _regionsPerSide * _regionSize.x, bounds.yMin + i / _regionsPerSide * _regionSize.y);
				regions[i] = new AIRegion(new Rect(min, _regionSize), _positionsPerRegionSide);
			}

			_context = new AIManagerContext(this);
		}

		private void Start()
		{
			_server = ServerController.instance;
			obstacles = FindObjectsOfType<Obstacle>();
			_pool = new PlayerPool(_prefab, gameObject, _botCount);
		}

		private void Update()
		{
			// Both timers start at 0, so the first Update scores positions and spawns a bot at
			// once.
			var now = Time.timeSinceLevelLoad;

			if (now >= _nextScore)
			{
				_nextScore = now + _scoreFrequency;
				ScorePositions();
			}

			if (_liveBots >= _botCount || now < _nextSpawn)
			{
				return;
			}

			_nextSpawn = now + _spawnFrequency;
			// The count rises before the pool is asked and falls only in Return.
			_liveBots++;

			var bot = _pool.Get(StartPositionHelper.instance.GetStartPosition());
			_server.HandlePlayerBot(bot, PlayerNames.GetRandomName(), default(DashMode));
		}

		private void ScorePositions()
		{
			for (var i = 0; i < regions.Length; i++)
			{
				var positions = regions[i].positions;

				for (var j = 0; j < positions.Length; j++)
				{
					var score = 0f;

					for (var k = 0; k < _scorers.Length; k++)
					{
						score += _scorers[k].Score(_context, positions[j]);
					}

					// The sum is truncated toward zero: 2.7 becomes 2 and -0.5 becomes 0.
					positions[j].score = (int) score;
				}
			}
		}

		public void Return(IPlayer bot)
		{
			_pool.Return(bot);
			_liveBots--;
		}

		public AIRegion GetRegion(Vector2 position)
		{
			var bounds = Constants.mapBounds;
			// Clamping files positions outside the bounds into the edge regions. With xMin = -50
			// and 10-unit regions, x = -3 gives column 4 and x = 80 gives column 9.
			var x = Mathf.Clamp((int) ((position.x - bounds.xMin) / _regionSize.x), 0, _regionsPerSide - 1);
			var y = Mathf.Clamp((int) ((position.y - bounds.yMin) / _regionSize.y), 0, _regionsPerSide - 1);

			return regions[y * _regionsPerSide + x];
		}

		public void GetRegions(Vector2 position, float radius, List<AIRegion> result)
		{
			for (var i = 0; i < regions.Length; i++)
			{
				var rect = regions[i].rectangle;
				// This is the rectangle's nearest point to the circle's center. The region counts
				// when that point lies within radius; result is appended to, never cleared.
				var nearest = new Vector2(Mathf.Clamp(position.x, rect.xMin, rect.xMax), Mathf.Clamp(position.y, rect.yMin, rect.yMax));

				if ((nearest - position).sqrMagnitude <= radius * radius)
				{
					result.Add(regions[i]);
				}
			}
		}

		public void Add(IPoint point)
		{
			GetRegion(point.position).points.Add(point);
		}

		public void Remove(IPoint point)
		{
			GetRegion(point.position).points.Remove(point);
		}

		public void Add(PowerComponent power)
		{
			GetRegion(power.position).powers.Add(power);
		}

		public void Remove(PowerComponent power)
		{
			GetRegion(power.position).powers.Remove(power);
		}
	}
}
