/*
 * Animates a collectible point while it is registered with the RendererManager singleton, with
 * registration following the enable state and camera visibility. Tick grows the point from zero to
 * _startSize over _startScaleTime, then in high quality pulses the halo scale, and it cycles the
 * color along a gradient on every pass. Passes are throttled by _renderFrequency, which follows
 * the graphics option.
 */
using Common;
using UnityEngine;

namespace Client {
	[RequireComponent(typeof(IPoint), typeof(SpriteRenderer))]
	public sealed class PointRenderer :
		MonoBehaviour,
		IOptionsUpdateListener,
		IRenderer,
		ITickListener {
		#region Editor Variables
		[SerializeField, Range(0.01f, 4f)] private float _gradientSpeed = 0.1f;

		[SerializeField, Range(0.1f, 5f)] private float _startSize = 1f;
		[SerializeField, Range(0.1f, 10f)] private float _startScaleTime = 2f;

		[SerializeField, Range(0.01f, 4f)] private float _minScale = 0.75f;
		[SerializeField, Range(0.1f, 5f)] private float _maxScale = 1f;
		[SerializeField, Range(0.001f, 0.999f)] private float _scaleSpeed = 0.1f;

		[SerializeField, Range(0.001f, 0.1f)] private float _lowQualityFrequency = 0.1f;
		[SerializeField, Range(0.001f, 0.1f)] private float _highQualityFrequency = 0.05f;

		[Header("Debugging"), SerializeField, ReadOnly]
		private float _lastRender = 0f;
		[SerializeField, ReadOnly]
		private float _lastEnable = 0f;
		[SerializeField, ReadOnly] private bool _highQuality;

		[SerializeField] private SpriteRenderer _haloRenderer;
		[SerializeField] private Gradient _gradient;

		[SerializeField, ReadOnly] private float _renderFrequency;
		#endregion

		private SpriteRenderer _renderer = null;
		private Transform _haloTransform;
		private float _randomTime;

		private void Awake() {
			_haloTransform = _haloTransform ?? _haloRenderer.transform;
			_renderer = _renderer ?? GetComponent<SpriteRenderer>();
			_highQuality = OptionsHelper.GetHighQualityGraphics();
			_renderFrequency = (_highQuality) ? _highQualityFrequency : _lowQualityFrequency;
			if (!_highQuality) {
				_haloRenderer.gameObject.SetActive(false);
			}
		}

		private void OnEnable() {
			SingletonMonoBehaviour<RendererManager>.instance.Register(this);

			transform.localScale = new Vector3(0f, 0f, 1f);
			_lastEnable = Time.timeSinceLevelLoad;
			// A random offset per point, so points spawned together do not pulse or change color
			// in step.
			_randomTime = Random.Range(0f, 10f);
		}

		private void OnDisable() {
			SingletonMonoBehaviour<RendererManager>.instance.Unregister(this);
		}

		void ITickListener.Tick() {
			var time = Time.timeSinceLevelLoad;
			if (time < _lastRender) {
				return;
			}

			// The next allowed time is set before the work; at 0.05 s that allows at most 20
			// updates per second.
			_lastRender = time + _renderFrequency;
			if (time - _lastEnable < _startScaleTime) {
				// Example: 1 s into a 2 s growth with size 1 gives scale 0.5.
				var scale = Mathf.Lerp(0f, _startSize, (time - _lastEnable) / _startScaleTime);
				transform.localScale = new Vector3(scale, scale, 1f);
			} else if (transform.localScale.x != _startSize) {
				transform.localScale = new Vector3(_startSize, _startSize, 1f);
			} else if (_highQuality) {
				var diff = (_maxScale - _minScale);
				// The halo scale moves between _maxScale and _minScale. With a range of 0.25 and
				// speed 0.1, each direction takes 2.5 s, starting at max when growth ends, before
				// the random offset.
				var scale = _minScale + (diff - Mathf.PingPong(((time + _randomTime) - (_lastEnable + _startScaleTime)) * _scaleSpeed, diff));
				_haloTransform.localScale = new Vector3(scale, scale, 1f);
			}

			var lerp = (time + _randomTime) * _gradientSpeed;
			// A triangle wave in 0..1 over a period of 2 in lerp: 0.5 gives 0.5, 1 gives 1, 1.5
			// gives 0.5 and 2 gives 0. At speed 0.1 a full cycle takes 20 s.
			lerp = 1f - Mathf.Abs(lerp - Mathf.Floor(lerp * 0.5f) * 2f - 1f);
			var color = _gradient.Evaluate(lerp);

			_renderer.color = color;
			if (_highQuality) {
				_haloRenderer.color = color;
			}
		}

		private void OnBecameInvisible() {
			SingletonMonoBehaviour<RendererManager>.instance.Unregister(this);
		}

		private void OnBecameVisible() {
			SingletonMonoBehaviour<RendererManager>.instance.Register(this);
			// Off-screen points miss Tick, so a point that comes into view after its growth window
			// is snapped to full size.
			if (Time.timeSinceLevelLoad - _lastEnable > _startScaleTime) {
				if (transform.localScale.x != _startSize) {
					transform.localScale = Vector3.one * _startSize;
				}
			}
		}

		void IOptionsUpdateListener.OnOptionsUpdate() {
			_highQuality = OptionsHelper.GetHighQualityGraphics();
			_haloRenderer.gameObject.SetActive(_highQuality);
			_renderFrequency = (_highQuality) ? _highQualityFrequency : _lowQualityFrequency;
		}
	}
}
