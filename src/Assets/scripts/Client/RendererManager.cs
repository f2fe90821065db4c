using System.Collections.Generic;
using Common;

namespace Client {
	public interface IRenderer : ITickListener {
	}

	// Ticks the registered renderers (points, powers) once a frame.
	public sealed class RendererManager : SingletonMonoBehaviour<RendererManager> {
		/// <summary>
		/// Register runs from both OnEnable and OnBecameVisible. The set makes repeats harmless,
		/// and each renderer ticks once a frame.
		/// </summary>
		private readonly HashSet<IRenderer> _renderers = new HashSet<IRenderer>();

		public void Register(IRenderer renderer) {
			_renderers.Add(renderer);
		}

		public void Unregister(IRenderer renderer) {
			_renderers.Remove(renderer);
		}

		private void Update() {
			// A Tick must not Register or Unregister, because changing the set during foreach
			// throws.
			foreach (var renderer in _renderers) {
				renderer.Tick();
			}
		}
	}
}
