/*
 * Drives a player's visuals from Tick. While the player is alive, it cycles a sprite sequence
 * forward and back at a rate that rises with speed, fades in after enabling, eases the pupils
 * toward the facing direction, fades the crown, shakes during a spring dash and places the trail
 * particles. After death it plays the remaining sprites and then the death sprites once, fading
 * out from the moment of being eaten. Listener callbacks for options, crown, dash, skin,
 * invisibility and invulnerability set the flags and timestamps that Tick reads, and _enabled
 * pauses all of it while the player is off-screen.
 */
#pragma warning disable 0618
using Common;
using MEC;
using System.Collections.Generic;
using UnityEngine;

namespace Client {
	[RequireComponent(typeof(PlayerComponent), typeof(SpriteRenderer))]
	public sealed class PlayerAnimator :
		MonoBehaviour,
		IPlayerEatenListener,
		IOptionsUpdateListener,
		IOnToggleCrownListener,
		IDashListener,
		ISkinUpdateListener,
		IPlayerInvisibleListener,
		IPlayerInvulnerableListener,
		ITickListener {

		#region Editor Variables
		[Header("Sprites")]
		[SerializeField] private Sprite[] _sprites = new Sprite[5];
		[SerializeField] private Sprite[] _deathSprites = new Sprite[5];

		[Header("Interval")]
		[SerializeField, Range(0.1f, 20f)] private float _animationInterval = 10f;
		[SerializeField, Range(0.1f, 20f)] private float _deathAnimationInterval = 7.5f;
		[SerializeField, Range(0.1f, 3f)] private float _fadeInTime = 1.5f;
		[SerializeField, Range(0.1f, 6f)] private float _fadeOutTime = 3f;
		[SerializeField, Range(10f, 100f)] private float _pupilsMoveSpeed = 30f;
		[SerializeField, Range(0.001f, 1f)] private float _pupilRadius = 0.05f;
		[SerializeField, Range(1, 20f)] private float _crownFadeTime = 3f;

		[Header("Dash")]
		[SerializeField, Range(1, 10f)] private float _dashMaxTime = 4f;
		[SerializeField, Range(0.001f, 1f)] private float _dashMaxShake = 0.1f;

		[Header("Speed Trail")]
		[SerializeField] private float _trailDistance = 0.25f;

		[Header("Invisibility")]
		[SerializeField] private float _invisibilityAlpha = 0.1f;

		[Header("Invulnerability")]
		[SerializeField] private float _colorChangeInterval = 0.05f;

		[Header("References")]
		[SerializeField] private SpriteRenderer _crownRenderer = null;
		[SerializeField] private Transform[] _pupils = new Transform[2];
		#endregion

		private SpriteRenderer[] _allRenderers;
		private SpriteRenderer _mainRenderer;
		private PlayerComponent _player;
		private ParticleSystem _trailParticles;

		/// <summary>
		/// _closing is the direction of the frame cycle. _index is the next frame to show and keeps
		/// counting past the alive frames during death.
		/// </summary>
		private bool _closing = false;
		private int _index = 0;
		private float _nextUpdate = 0f;
		/// <summary>
		/// Time of being eaten; 0 means not eaten since the last enable, which keeps the death fade
		/// from running.
		/// </summary>
		private float _lastEaten = 0f;
		private bool _highQuality = false;
		private bool _enabled = false;
		private float _crownTargetAlpha = 0f;
		/// <summary>
		/// Start time of a crown fade; 0 means no fade is in progress.
		/// </summary>
		private float _crownTime = 0f;
		private bool _dashing = false;
		private float _lastDashTime = 0f;
		private float _lastEnable = 0f;
		private bool _showSpeedTrails = false;
		private bool _invisible = false;
		private bool _invulnerable = false;
		private CoroutineHandle _invulnerableColorChangeHandle;

		private void Awake() {
			_allRenderers = GetComponentsInChildren<SpriteRenderer>(true);
			_mainRenderer = GetComponent<SpriteRenderer>();
			_player = GetComponent<PlayerComponent>();
			_trailParticles = GetComponentInChildren<ParticleSystem>();
			// Moved under the prefab manager, so the trail does not follow the player's transform;
			// Tick and StartTrail place it by hand.
			_trailParticles.transform.SetParent(SingletonMonoBehaviour<PrefabManager>.instance.transform);
			_trailParticles.Stop();
		}

		private void OnEnable() {
			_nextUpdate = _lastEnable = Time.timeSinceLevelLoad;
			_lastEaten = 0f;
			_enabled = true;
			_invisible = false;
			_invulnerable = false;

			_index = 0;
			_highQuality = OptionsHelper.GetHighQualityGraphics();

			// In high quality the player starts transparent and Tick fades it in over _fadeInTime;
			// in low quality it shows at full alpha at once.
			if (_highQuality) {
				_allRenderers.SetRenderersAlpha(0f);
			} else {
				_allRenderers.SetRenderersAlpha(1f);
			}

			// OnEaten decrements the order layer; this increments it back only when the main
			// renderer is not at order 2.
			if (_mainRenderer.sortingOrder != 2) {
				_allRenderers.IncrementRenderersOrderLayer();
			}

			_crownRenderer.gameObject.SetActive(SingletonMonoBehaviour<ScoreboardUIController>.instance.IsScoreboardLeader(_player));
			_showSpeedTrails = OptionsHelper.GetShowSpeedTrails();
			if (_showSpeedTrails) {
				// StartTrail checks the flags again when the delay ends, because they can change
				// during the fade-in.
				Timing.CallDelayed(_fadeInTime, StartTrail);
			}
		}

		private void OnDisable() {
			_enabled = false;
			if (_highQuality) {
				_allRenderers.SetRenderersAlpha(0f);
			}
			_trailParticles.Stop();

			// Stops the flashing coroutine and clears the flag, so a later SetInvulnerable(true)
			// is not ignored and starts a new one.
			if (_invulnerable) {
				Timing.KillCoroutines(_invulnerableColorChangeHandle);
				_invulnerable = false;
			}
		}

		void ITickListener.Tick() {
			if (!_enabled) {
				return;
			}

			float time = Time.timeSinceLevelLoad;
			if (time < _nextUpdate) {
				return;
			}

			if (!_player.isDead) {
				// Example: speed 5 of max 10 with interval 10 gives 15 frames per second, so the
				// next frame is due in about 0.067 s.
				float speedPercentage = _player.sync.speed / _player.sync.maxSpeed;
				float interval = _animationInterval * (1f + speedPercentage);
				_nextUpdate = time + 1f / interval;

				// Fade player in if applicable
				if (_highQuality && time - _lastEnable < _fadeInTime) {
					_allRenderers.FadeIn(_lastEnable, _fadeInTime);
				}

				// Apply the final effects to the player
				HandlePupils();
				HandleCrown();
				HandleDashing(time);

				// Move trail particles
				if (_showSpeedTrails) {
					// The trail sits _trailDistance behind the player along the transform's
					// forward axis.
					_trailParticles.transform.position = _player.position - (Vector2)(_player.transform.forward * _trailDistance);
				}

				// Animate
				_mainRenderer.sprite = _sprites[_index];
				// With 5 sprites the frames shown are 0,1,2,3,4,4,3,2,1,0,0,1…. At each end the
				// step is undone and the direction flips, so each end frame is shown twice.
				_index += _closing ? -1 : 1;
				if (_index >= _sprites.Length) {
					_closing = true;
					_index--;
				} else if (_index < 0) {
					_closing = false;
					_index++;
				}
			} else {
				// Death frames run at a fixed rate, whatever the speed.
				_nextUpdate = time + 1f / _deathAnimationInterval;

				if (_highQuality && _lastEaten > 0f) {
					_allRenderers.FadeOut(_lastEaten, _fadeOutTime);
				}

				// The index continues from where the alive cycle stopped. With 5 and 5 sprites and
				// death at index 2, frames 2–4 play, then death frames 0–4, and the last one
				// stays.
				if (_index < _sprites.Length) {
					_mainRenderer.sprite = _sprites[_index++];
				} else if (_index < _sprites.Length + _deathSprites.Length) {
					_mainRenderer.sprite = _deathSprites[_index++ - _sprites.Length];
				}
			}
		}

		private void HandlePupils() {
			var scale = _player.transform.localScale.x;
			// The rotation is scaled by a constant before conversion to radians. (sin(-a), cos(a))
			// is the up vector rotated by that angle.
			var angle = (float)(1.411764705882353 * _player.rotation * Mathf.Deg2Rad);
			var direction = new Vector2(Mathf.Sin(-angle), Mathf.Cos(angle));

			for (int i = 0; i < _pupils.Length; i++) {
				Vector2 origin = _pupils[i].parent.position;
				Vector2 target = origin + (direction * _pupilRadius * scale);

				// Each pupil eases toward a point _pupilRadius × scale from its parent. With a
				// fixed delta of 0.02 and speed 30, it covers 60% of the remaining gap per tick.
				_pupils[i].position = Vector2.Lerp(_pupils[i].position, target, Time.fixedDeltaTime * _pupilsMoveSpeed);
			}
		}

		private void HandleCrown() {
			// Crown fades run only in high quality, and only while _crownTime marks a pending
			// fade.
			if (!_highQuality || _crownTime == 0f) {
				return;
			}

			float t = Time.timeSinceLevelLoad - _crownTime;
			// The fade starts at 0 when the target is 1 and at 1 otherwise, which includes the
			// invisibility alpha. With a 3 s fade, 1.5 s in gives 0.5.
			float percentage = Mathf.Clamp01(Mathf.Lerp(_crownTargetAlpha == 1f ? 0f : 1f, _crownTargetAlpha, t / _crownFadeTime));
			_crownRenderer.color = new Color(1f, 1f, 1f, percentage);
			// Reaching the target ends the fade; a crown faded to 0 is also deactivated.
			if (Mathf.Approximately(percentage, _crownTargetAlpha)) {
				_crownTime = 0f;
				if (_crownTargetAlpha == 0f) {
					_crownRenderer.gameObject.SetActive(false);
				}
			}
		}

		private void HandleDashing(float time) {
			// The shake grows linearly with dash time up to _dashMaxShake. For example, 2 s into a
			// 4 s max gives offsets of up to 0.05, added to the player's position.
			if (_dashing && _player.dashMode == DashMode.SpringDash) {
				float dt = time - _lastDashTime;
				float t = Mathf.Clamp01(dt / _dashMaxTime);
				_player.position += (Random.insideUnitCircle * t * _dashMaxShake);
			}
		}

		/// <summary>
		/// Off-screen players skip Tick and stop their trail until OnBecameVisible.
		/// </summary>
		private void OnBecameInvisible() {
			_enabled = false;
			_trailParticles.Stop();
		}

		private void OnBecameVisible() {
			_enabled = true;
			// Fades do not advance while off-screen, so alpha is reapplied here. Invisible players
			// get the reduced alpha, and others jump to full once the fade-in window has passed.
			if (_invisible) {
				_allRenderers.SetRenderersAlpha(_invisibilityAlpha);
			} else if (Time.timeSinceLevelLoad - _lastEnable >= _fadeInTime) {
				if (_mainRenderer.color.a < 1f) {
					_allRenderers.SetRenderersAlpha(1f);
				}
				StartTrail();
			}
		}

		private void StartTrail() {
			if (_enabled && _showSpeedTrails && !_trailParticles.isPlaying) {
				_trailParticles.transform.position = _player.position - (Vector2)(_player.transform.forward * _trailDistance);
				_trailParticles.Play();
			}
		}

		void IPlayerEatenListener.OnEaten(Vector2 position, EatenType eatenType) {
			if (_invisible) {
				SetInvisibility(false);
			}
			// A nonzero _lastEaten starts the death fade in Tick.
			_lastEaten = Time.timeSinceLevelLoad;
			_allRenderers.DecrementRenderersOrderLayer();
		}

		void IOnToggleCrownListener.OnToggleCrown(bool enabled) {
			if (_highQuality) {
				if (enabled && !_crownRenderer.gameObject.activeSelf) {
					_crownRenderer.gameObject.SetActive(true);
					// enabled is true here, so the crown starts at alpha 0 and HandleCrown fades
					// it in.
					_crownRenderer.color = new Color(1f, 1f, 1f, enabled ? 0f : 1f);
				}
				// Invisible players fade the crown to the invisibility alpha rather than to full.
				_crownTargetAlpha = enabled ? (_invisible ? _invisibilityAlpha : 1f) : 0f;
				_crownTime = Time.timeSinceLevelLoad;
			} else if (_crownRenderer.gameObject.activeSelf != enabled) {
				_crownRenderer.gameObject.SetActive(enabled);
				if (_invisible) {
					_crownRenderer.SetRendererAlpha(_invisibilityAlpha);
				}
			}
		}

		void IDashListener.OnDash(bool dash) {
			_dashing = dash;
			if (_dashing) {
				_lastDashTime = Time.timeSinceLevelLoad;
			}
		}

		void IOptionsUpdateListener.OnOptionsUpdate() {
			_highQuality = OptionsHelper.GetHighQualityGraphics();

			_showSpeedTrails = OptionsHelper.GetShowSpeedTrails();
			// Otherwise StartTrail runs, and it does nothing unless trails are on, the animator is
			// enabled and the trail is not already playing.
			if (!_showSpeedTrails && _trailParticles.isPlaying) {
				_trailParticles.Stop();
			} else {
				StartTrail();
			}
		}

		void ISkinUpdateListener.OnSkinUpdate(SkinType type) {
			SetSkin(type);
		}

		private void SetSkin(SkinType type) {
			var skin = SingletonMonoBehaviour<PrefabManager>.instance.GetSkin(type);
			_mainRenderer.material = skin;

			// Non-default skins use a white tint and take the trail's over-lifetime color from the
			// skin; the default skin tints with the player color.
			if (type != SkinType.Default) {
				var skinColor = Color.white;
				if (_invisible) {
					skinColor = skinColor.SetAlpha(_invisibilityAlpha);
				}
				_mainRenderer.color = skinColor;
				_trailParticles.SetColor(skinColor);

				var color = SingletonMonoBehaviour<PrefabManager>.instance.GetSkinColor(type);
				_trailParticles.SetColorOverLifetime(color);
			} else {
				var color = _player.playerColor;
				if (_invisible) {
					color = color.SetAlpha(_invisibilityAlpha);
				}
				_mainRenderer.color = color;
				_trailParticles.SetColor(color);
			}
		}

		void IPlayerInvisibleListener.OnInvisibility(bool invisible) {
			SetInvisibility(invisible);
		}

		private void SetInvisibility(bool invisible) {
			if (_invisible == invisible) {
				return;
			}
			_invisible = invisible;

			// This checks MonoBehaviour.enabled, not _enabled, so alpha also changes while the
			// player is off-screen.
			if (enabled) {
				if (invisible) {
					_allRenderers.SetRenderersAlpha(_invisibilityAlpha);
					_trailParticles.Stop();
				} else {
					_allRenderers.SetRenderersAlpha(1f);
					StartTrail();
				}
			}
		}

		void IPlayerInvulnerableListener.SetInvulnerable(bool invulnerable) {
			if (_invulnerable == invulnerable) {
				return;
			}
			_invulnerable = invulnerable;

			if (invulnerable) {
				// Runs in LateUpdate; the coroutine ends on its own once _invulnerable turns
				// false.
				_invulnerableColorChangeHandle = Timing.RunCoroutine(InvulnerabilityColorFlash(), Segment.LateUpdate);
			}
		}

		private IEnumerator<float> InvulnerabilityColorFlash() {
			// First resets to the default skin, then flashes random colors every
			// _colorChangeInterval, and finally restores the player's own skin.
			SetSkin(SkinType.Default);

			while (_invulnerable) {
				if (_enabled) {
					var skinColor = ColorHelper.GetRandomColor();
					if (_invisible) {
						skinColor = skinColor.SetAlpha(_invisibilityAlpha);
					}
					_mainRenderer.color = skinColor;
					if (_showSpeedTrails) {
						_trailParticles.SetColor(skinColor);
					}
				}

				yield return Timing.WaitForSeconds(_colorChangeInterval);
			}

			SetSkin(_player.skinType);
		}
	}
}
