/*
 * Holds per-bot state that the Apex AI actions and scorers share. The constructor stores the
 * controlled player, its controller and its personality. It also copies the layer masks and the
 * squared half region size from the AIManager singleton. Actions write the nearest player and the
 * best position here for later actions and scorers to read.
 */
using System;
using Apex.AI;
using Common;
using UnityEngine;

namespace Server.AI
{
	public class AIContext : IAIContext
	{
		/// <summary>
		/// Static, so every context and every caller shares this one buffer. Sized 36, so a single
		/// overlap query reports at most 36 colliders.
		/// </summary>
		private static readonly Collider2D[] _colliderBuffer = new Collider2D[36];

		private Common.IPlayer _player;
		private AIPlayerController _ai;

		public AIContext(Common.IPlayer player, AIPlayerController ai, AIPersonalityType aiPersonalityType)
		{
			_player = player;
			_ai = ai;
			this.aiPersonalityType = aiPersonalityType;

			var manager = SingletonMonoBehaviour<AIManager>.instance;

			obstaclesLayer = manager.obstaclesLayer;
			playersLayer = manager.playersLayer;
			// Kept squared so range checks can compare it with sqrMagnitude without a square root;
			// a half size of 5 gives 25.
			halfRegionSizeSqr = manager.halfAverageRegionSize * manager.halfAverageRegionSize;
		}

		public static Collider2D[] colliderBuffer
		{
			get
			{
				// Cleared on every read so unused slots stay null; callers skip nulls instead of
				// using the hit count the overlap query returns.
				Array.Clear(_colliderBuffer, 0, _colliderBuffer.Length);

				return _colliderBuffer;
			}
		}
		public Common.IPlayer player
		{
			get { return _player; }
		}
		public AIPlayerController ai
		{
			get { return _ai; }
		}
		public float lastDash
		{
			get;
			set;
		}
		public LayerMask obstaclesLayer
		{
			get;
			private set;
		}
		public LayerMask playersLayer
		{
			get;
			private set;
		}
		public IPlayer nearestPlayer
		{
			get;
			set;
		}
		public ScoredPosition bestPosition
		{
			get;
			set;
		}
		public float halfRegionSizeSqr
		{
			get;
			private set;
		}
		public AIPersonalityType aiPersonalityType
		{
			get;
			private set;
		}
	}
}
