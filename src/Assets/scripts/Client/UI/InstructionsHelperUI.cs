/*
 * Shows a dash hint while the local player is alive and has gone _maxShowFrequency seconds without
 * dashing, at most once per that interval. Tick decides on each tick whether to show, fade or hide
 * the hint. Show restores full alpha and sets the fade end, and Fade lowers alpha only over the
 * second half of _fadeOutTime. Toggle flips _showing and the parent's active state together, so
 * the two stay in step.
 */
using UnityEngine;
using TMPro;
using System;
using Common;

namespace Client
{
	[Obsolete]
	public sealed class InstructionsHelperUI : MonoBehaviour, ITickListener
	{
		[Space]
		[SerializeField]
		private RectTransform _parent;
		[SerializeField]
		private float _maxShowFrequency = 90;
		[SerializeField]
		private float _fadeOutTime = 6;

		private TextMeshProUGUI _text;
		/// <summary>
		/// Starts at float.MinValue so the first Show always toggles the hint on.
		/// </summary>
		private float _fadeEnd = float.MinValue;
		private float _maxAlpha = 0;

		private float _halfFadeOutTime;
		private float _nextDashShow;
		private bool _showing;
		
		void Awake()
		{
			_halfFadeOutTime = _fadeOutTime * 0.5f;
			_text = _parent.GetComponentInChildren<TextMeshProUGUI>();
			// The full alpha is read from the text colour set in the inspector.
			_maxAlpha = _text.color.a;
			_parent.gameObject.SetActive(false);
			_showing = false;
		}

		void Show(float time)
		{
			// Showing again before the previous fade ends only extends it, with no second Toggle
			// that would hide it.
			bool toggle = time > _fadeEnd;
			_fadeEnd = time + _fadeOutTime;
			_text.color = _text.color.SetAlpha(_maxAlpha);

			if(toggle)
			{
				Toggle();
			}
		}

		void Toggle()
		{
			_showing = !_showing;
			_parent.gameObject.SetActive(_showing);
		}

		void Fade(float time)
		{
			float difference = _fadeEnd - time;

			if(difference < _halfFadeOutTime)
			{
				// With _fadeOutTime 6, alpha stays at _maxAlpha for three seconds. At 1.5 seconds
				// left the percent is 0.5, so alpha is half of _maxAlpha.
				float fadePercent = 1f - Mathf.Clamp01(difference / _halfFadeOutTime);
				float alpha = Mathf.Lerp(_maxAlpha, 0, fadePercent);
				_text.color = _text.color.SetAlpha(alpha);
			}
		}

		void ITickListener.Tick()
		{
			ClientController clientController = ClientController.instance;
			IPlayer localPlayer = clientController.localPlayer;

			if(localPlayer == null || localPlayer.isDead)
			{
				if(_showing)
				{
					Toggle();
				}
				return;
			}

			// Time.timeSinceLevelLoad is way more reliable than clientController.currentTick;
			// the client tick has to keep syncing with server ticks which creates glitches.
			float time = Time.timeSinceLevelLoad;
			float playerTimeAlive = time - clientController.startPlayTime;
			
			// A recent dash hides the hint and skips the rest of the tick.
			if(playerTimeAlive - localPlayer.lastDash < _maxShowFrequency)
			{
				if(_showing)
				{
					Toggle();
				}
				return;
			}

			if(!_showing)
			{
				if(time > _nextDashShow)
				{
					_nextDashShow = time + _maxShowFrequency;
					Show(time);
				}
			}
			else
			{
				if (time <= _fadeEnd)
				{
					Fade(time);
				}
				else
				{
					Toggle();
				}
			}
		}
	}
}
