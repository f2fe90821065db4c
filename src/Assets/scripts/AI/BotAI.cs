using Apex.AI;
using Apex.AI.Components;
using UnityEngine;

namespace Server.AI
{
	// What the AI bot's Apex AI assets and its UtilityAIComponent held: a scanner AI (PlayerScanner every tick) and
	// the decision AI, whose qualifiers win in this order: chase (an Offensive bot with a living nearest player, 80),
	// spin at random (70), move to the best point once near the best position (60); otherwise (50) find the best
	// position and move to it.
	public static class BotAI
	{
		private static readonly UtilityAI _scanner = new UtilityAI {defaultAction = new PlayerScanner()};

		private static readonly UtilityAI _decision = new UtilityAI
		{
			qualifiers =
			{
				new Qualifier
				{
					scorers = {new HasAIPersonalityType {score = 40f}, new HasNearestPlayer {score = 40f}},
					action = new MoveToNearestPlayer()
				},
				new Qualifier {scorers = {new IsRandomChance {score = 70f}}, action = new SpinAround()},
				new Qualifier
				{
					scorers = {new BestPositionInRangeScorer {score = 60f}},
					action = new MoveToBestPoint {scorers = {new NearestPointScorer(), new PointPointsScorer()}}
				}
			},
			defaultScore = 50f,
			defaultAction = new CompositeAction
			{
				actions =
				{
					new IdentifyBestPosition
					{
						scorers = {new ScoredPositionScorer(), new NearestPositionScorer(), new CenterDistanceScorer(), new EdgePositionScorer()}
					},
					new MoveToBestPosition()
				}
			}
		};

		// Gives an AI bot (its prefab) the runner of these AIs.
		public static void AddTo(GameObject bot)
		{
			var runner = bot.AddComponent<UtilityAIComponent>();

			runner.ais.Add(_scanner);
			runner.ais.Add(_decision);
		}
	}
}
