// Stand-in for Apex Game Tools' Apex Utility AI (no Unity here): the scorer and action bases the project derives
// from, and the smallest runtime that runs an AI: a root selector of qualifiers (summed contextual scorers, an
// action) with a default action, built in code where Apex loads an AI asset.
using System;
using System.Collections.Generic;

namespace Apex.AI
{
	public interface IAIContext
	{
	}

	public interface IRequireTermination
	{
		void Terminate(IAIContext context);
	}

	public abstract class ContextualScorerBase
	{
		public float score;

		public abstract float Score(IAIContext context);
	}

	public abstract class OptionScorerBase<T>
	{
		public abstract float Score(IAIContext context, T option);
	}

	public abstract class ActionBase
	{
		public abstract void Execute(IAIContext context);
	}

	public struct ScoredOption<T>
	{
		public T option;
		public float score;
	}

	public abstract class ActionWithOptions<T> : ActionBase
	{
		public readonly List<OptionScorerBase<T>> scorers = new List<OptionScorerBase<T>>();

		// The option with the highest sum of the option scorers (ties: the first); default(T) when there is none.
		protected T GetBest(IAIContext context, IList<T> options)
		{
			var best = default(T);
			var bestScore = float.NegativeInfinity;
			for (var i = 0; i < options.Count; i++)
			{
				var score = 0f;
				foreach (var scorer in scorers) score += scorer.Score(context, options[i]);
				if (score > bestScore)
				{
					best = options[i];
					bestScore = score;
				}
			}
			return best;
		}
	}

	public sealed class CompositeAction : ActionBase
	{
		public readonly List<ActionBase> actions = new List<ActionBase>();

		public override void Execute(IAIContext context)
		{
			foreach (var action in actions) action.Execute(context);
		}
	}

	// A sum-of-children qualifier.
	public sealed class Qualifier
	{
		public readonly List<ContextualScorerBase> scorers = new List<ContextualScorerBase>();
		public ActionBase action;

		public float Score(IAIContext context)
		{
			var sum = 0f;
			foreach (var scorer in scorers) sum += scorer.Score(context);
			return sum;
		}
	}

	// An AI asset (Apex keeps its AIs in a ScriptableObject): a Unity object, so a cloned runner keeps its AIs.
	public sealed class UtilityAI : UnityEngine.Object
	{
		public readonly Guid id = Guid.NewGuid();
		public readonly List<Qualifier> qualifiers = new List<Qualifier>();
		public ActionBase defaultAction;
		public float defaultScore;

		// The action of the highest-scoring qualifier (ties: the first); the default action unless one scores above
		// the default score.
		public ActionBase Select(IAIContext context)
		{
			var best = defaultAction;
			var bestScore = defaultScore;
			foreach (var qualifier in qualifiers)
			{
				var score = qualifier.Score(context);
				if (score > bestScore)
				{
					best = qualifier.action;
					bestScore = score;
				}
			}
			return best;
		}
	}
}

namespace Apex.AI.Components
{
	using Apex.AI;
	using UnityEngine;

	public interface IContextProvider
	{
		IAIContext GetContext(Guid aiId);
	}

	// Runs its AIs in order every interval with the context from the object's IContextProvider; an action that
	// needs termination is terminated when another action is chosen, or when the runner is disabled.
	public sealed class UtilityAIComponent : MonoBehaviour
	{
		public List<UtilityAI> ais = new List<UtilityAI>();
		public float interval = 0.2f;
		readonly Dictionary<UtilityAI, ActionBase> _running = new Dictionary<UtilityAI, ActionBase>();
		IContextProvider _provider;
		float _nextTick;

		void Awake()
		{
			_provider = GetComponent<IContextProvider>();
		}

		void Update()
		{
			if (Time.time < _nextTick) return;
			_nextTick = Time.time + interval;
			foreach (var ai in ais)
			{
				var context = _provider.GetContext(ai.id);
				var action = ai.Select(context);
				if (_running.TryGetValue(ai, out var running) && running != action) Terminate(running, context);
				_running[ai] = action;
				action?.Execute(context);
			}
		}

		void OnDisable()
		{
			foreach (var pair in _running) Terminate(pair.Value, _provider.GetContext(pair.Key.id));
			_running.Clear();
		}

		static void Terminate(ActionBase action, IAIContext context)
		{
			(action as IRequireTermination)?.Terminate(context);
		}
	}
}

namespace Apex.AI.Visualization
{
	using Apex.AI;
	using UnityEngine;

	// Gizmos and the editor's visualizer hooks do not run here (no editor): these bases carry the members the
	// project's visualizers override.
	public abstract class ContextGizmoVisualizerComponent : MonoBehaviour
	{
		protected abstract void DrawGizmos(IAIContext context);
	}

	public abstract class ActionWithOptionsVisualizerComponent<T, TData> : MonoBehaviour where T : ActionWithOptions<TData>
	{
		protected abstract IList<TData> GetOptions(IAIContext context);

		protected virtual void DrawGUI(IList<ScoredOption<TData>> scoredOptions)
		{
		}

		protected virtual void DrawGizmos(IList<ScoredOption<TData>> scoredOptions)
		{
		}
	}
}

namespace Apex.Serialization
{
	// Marks the fields an AI asset stores; nothing reads it here.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ApexSerializationAttribute : Attribute
	{
	}
}

namespace Apex.Utilities
{
	// Keeps the namespace that IdentifyBestPosition imports; the ListBufferPool it uses is the project's (Common).
	internal static class Namespace
	{
	}
}
