/*
 * Fades a power pickup in from its start time, then flashes its alpha more deeply as its life runs
 * out. Tick comes from the RendererManager singleton while the pickup is registered, which follows
 * enable state and visibility. After the fade-in, updates are throttled by a frequency that
 * depends on the graphics option.
 */
using Common;
using UnityEngine;

namespace Client {
	[RequireComponent(typeof(ClientPowerComponent), typeof(SpriteRenderer))]
	public sealed class PowerRenderer :
		MonoBehaviour,
		IOptionsUpdateListener,
		IRenderer,
		ITickListener {

		#region Editor Variables
		[SerializeField, Range(0.001f, 0.1f)] private float _highQualityFrequency = 0.05f;
		[SerializeField, Range(0.01f, 1f)] private float _lowQualityFrequency = 0.1f;
		[SerializeField, Range(0.01f, 0.9f)] private float _minAlpha = 0.1f;
		[SerializeField, Range(1, 100f)] private float _flashSpeed = 6f;
		[SerializeField, Range(0.1f, 10f)] private float _fadeInTime = 3f;
		#endregion

		private ClientPowerComponent _power;
		private SpriteRenderer _renderer;
		private float _nextRender = 0f;
		private float _frequency = 0f;

		private void Awake() {
			_power = GetComponent<ClientPowerComponent>();
			_renderer = GetComponent<SpriteRenderer>();

			_frequency = OptionsHelper.GetHighQualityGraphics() ? _highQualityFrequency : _lowQualityFrequency;
		}

		private void OnEnable() {
			SingletonMonoBehaviour<RendererManager>.instance.Register(this);
			// Starts transparent; Tick fades it in over _fadeInTime, measured from the power's
			// start time.
			_renderer.SetRendererAlpha(0f);
		}

		private void OnDisable() {
			SingletonMonoBehaviour<RendererManager>.instance.Unregister(this);
		}

		void ITickListener.Tick() {
			var power = _power.power;
			var lifeLeft = power.lifeLeft;
			// Inactive or expired powers keep their last color.
			if (!_power.active || lifeLeft <= 0f) {
				return;
			}

			var time = Time.timeSinceLevelLoad;
			// The fade-in runs on every tick, without the throttle.
			if (time - power.startTime < _fadeInTime) {
				_renderer.FadeIn(power.startTime, _fadeInTime);
				return;
			}

			if (time < _nextRender) {
				return;
			}
			_nextRender = time + _frequency;

			// percentage is the fraction of life used, and it scales a 0..1 sine. Example: with
			// duration 10, lifeLeft 5 and _minAlpha 0.1, colorAlpha ranges 0..0.5 and alpha ranges
			// 0.6..1.
			var percentage = 1f - (lifeLeft / power.duration);
			var colorAlpha = ((0.5f + 0.5f * Mathf.Sin((power.duration -lifeLeft) * _flashSpeed)) * percentage);
			var alpha = Mathf.Clamp01(_minAlpha + (1f - colorAlpha));
			var color = _renderer.color;
			_renderer.color = new Color(color.r, color.g, color.b, alpha);
		}

		private void OnBecameInvisible() {
			SingletonMonoBehaviour<RendererManager>.instance.Unregister(this);
		}

		private void OnBecameVisible() {
			SingletonMonoBehaviour<RendererManager>.instance.Register(this);
			// Snaps to full alpha when the pickup comes into view after the fade-in window.
			if (Time.timeSinceLevelLoad - _power.power.startTime > _fadeInTime) {
				if (_renderer.color.a != 1f) {
					_renderer.SetRendererAlpha(1f);
				}
			}
		}

		void IOptionsUpdateListener.OnOptionsUpdate() {
			_frequency = OptionsHelper.GetHighQualityGraphics() ? _highQualityFrequency : _lowQualityFrequency;
		}
	}
}
