/*
 * Shows one short feedback message at a time (level change, scoreboard position, leader, power
 * pickup, kill or dash hint) and fades it out over _fadeOutTime seconds. The static methods route
 * to ShowText on the singleton, and a request that arrives while a message is on screen is queued
 * in arrival order. Tick, called through ITickListener, lowers the alpha on each tick. Once the
 * fade time has passed, Tick hides the text, restores its alpha to _maxAlpha and starts the next
 * queued message. Clear drops the queue and hides every text at once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Common;

namespace Client
{
	// class needs to be sealed for singleton to work
	public sealed class GameFeedbackUI : SingletonMonoBehaviour<GameFeedbackUI>, ITickListener
	{
		// Data
		private struct UIGameObject
		{
			public UIGameFeedbackType type;
			public string parameter;

			public UIGameObject (UIGameFeedbackType type, string parameter)
			{
				this.type = type;
				this.parameter = parameter;
			}
		}

		private enum UIGameFeedbackType
		{
			None,
			LevelUp,
			LevelDown,
			ScoreboardChange,
			HighestScorer,
			PowerEaten,
			Kill,
			DashInstruction
		}

		// Editor properties
		[Header("Level Change")]
		[SerializeField]
		private TextMeshProUGUI _levelUpText;
		[SerializeField]
		private TextMeshProUGUI _levelDownText;

		[Header("Scoreboard Change")]
		[SerializeField]
		private TextMeshProUGUI _scoreboardChangeText;
		[SerializeField]
		private TextMeshProUGUI _scoreboardChangeLabel;
		[SerializeField]
		private TextMeshProUGUI _highestScorerText;

		[Header("Power Eaten")]
		[SerializeField]
		private TextMeshProUGUI _powerEatenText;
		[SerializeField]
		private TextMeshProUGUI _powerEatenLabel;
		
		[Header("Kills")]
		[SerializeField]
		private TextMeshProUGUI _killText;
		
		[Header("Dash Instruction")]
		[SerializeField]
		private TextMeshProUGUI _dashInstructionText;

		[SerializeField]
		private float _fadeOutTime = 4;
		[SerializeField]
		private float _maxAlpha = 0.75f;

		// Local copies
		private float _oneOverFadeOutTime;

		// TMPro State Machine for strings
		private float _endFade = 0;
		private bool _showing = false;
		private TextMeshProUGUI _currentText;
		private TextMeshProUGUI _currentLabel;

		// Display queue
		private readonly Queue<UIGameObject> _queue = new Queue<UIGameObject>(8);

		protected override void Awake ()
		{
			base.Awake();
			_oneOverFadeOutTime = 1f / _fadeOutTime;
		}

		// Update each text field
		void ITickListener.Tick ()
		{
			if (!_showing)
			{
				return;
			}

			float time = Time.timeSinceLevelLoad;

			if(time <= _endFade)
			{
				// The lerp factor runs from 0 when the message is shown to 1 at _endFade. With
				// _fadeOutTime 4 and _maxAlpha 0.75, two seconds in gives a factor of 0.5 and an
				// alpha of 0.375.
				float alpha = Mathf.Lerp(_maxAlpha, 0, 1f - (_endFade - time) * _oneOverFadeOutTime);
				// When there is a label, it gets the text's whole colour, including RGB, not just
				// the alpha.
				Color newColor = _currentText.color.SetAlpha(alpha);
				_currentText.color = newColor;

				if(_currentLabel != null)
				{
					_currentLabel.color = newColor;
				}
			} 
			else
			{
				_showing = false;
				// Alpha is set back to _maxAlpha before hiding so the text is fully visible the
				// next time it is shown.
				Color newColor = _currentText.color.SetAlpha(_maxAlpha);
				_currentText.gameObject.SetActive(false);
				_currentText.color = newColor;

				if(_currentLabel != null)
				{
					_currentLabel.gameObject.SetActive(false);
					_currentLabel.color = newColor;
				}

				// Only one queued entry starts per expiry, and it starts in the same tick the
				// previous message ends.
				if(_queue.Count > 0)
				{
					UIGameObject next = _queue.Dequeue();
					ShowText(next.type, next.parameter);
				}
			}
		}

		private void ShowText (UIGameFeedbackType type, string parameter)
		{
			if(_showing)
			{
				// A message that arrives while another is visible waits in the queue instead of
				// replacing it.
				_queue.Enqueue(new UIGameObject(type, parameter));
				return;
			}
			
			_showing = true;
			_endFade = Time.timeSinceLevelLoad + _fadeOutTime;
			// The label is reset because only ScoreboardChange and PowerEaten use one; a stale
			// label would otherwise be faded and hidden along with an unrelated text.
			_currentLabel = null;

			switch(type)
			{
				case UIGameFeedbackType.LevelUp:
				{
					// parameter is ignored for this type and the other label-less types; their
					// text comes from the inspector.
					_currentText = _levelUpText;
					break;
				}

				case UIGameFeedbackType.LevelDown:
				{
					_currentText = _levelDownText;
					break;
				}

				case UIGameFeedbackType.ScoreboardChange:
				{
					_currentLabel = _scoreboardChangeLabel;
					_currentText = _scoreboardChangeText;
					_currentText.text = parameter;
					break;
				}

				case UIGameFeedbackType.HighestScorer:
				{
					_currentText = _highestScorerText;
					break;
				}

				case UIGameFeedbackType.PowerEaten:
				{
					_currentLabel = _powerEatenLabel;
					_currentText = _powerEatenText;
					_currentText.text = parameter;
					break;
				}

				case UIGameFeedbackType.Kill:
				{
					_currentText = _killText;
					break;
				}

				case UIGameFeedbackType.DashInstruction:
				{
					_currentText = _dashInstructionText;
					break;
				}

				default:
				{
					// None or an unlisted type throws here, after _showing and _endFade have
					// already been set.
					throw new NotImplementedException("UIGameFeedback feedback " + type + " not implemented!");
				}
			}

			_currentText.gameObject.SetActive(true);
			
			if(_currentLabel != null)
			{
				_currentLabel.gameObject.SetActive(true);
			}
		}

		#region Public Interface

		public static void Clear ()
		{
			// Unlike the Show methods, Clear tolerates a missing singleton, so it can be called
			// before the UI exists or after it is gone.
			if(instance != null)
			{
				instance.DoClear();
			}
		}

		private void DoClear ()
		{
			_queue.Clear();

			// With _showing reset, Tick returns early until the next ShowText.
			_showing = false;
			_endFade = 0;
			_currentLabel = null;
			_currentText = null;

			_levelDownText.gameObject.SetActive(false);
			_levelUpText.gameObject.SetActive(false);
			_scoreboardChangeLabel.gameObject.SetActive(false);
			_scoreboardChangeText.gameObject.SetActive(false);
			_highestScorerText.gameObject.SetActive(false);
			_powerEatenLabel.gameObject.SetActive(false);
			_powerEatenText.gameObject.SetActive(false);
			_killText.gameObject.SetActive(false);
			_dashInstructionText.gameObject.SetActive(false);
		}

		public static void ShowDashInstruction ()
		{
			// These Show methods dereference instance without a check, so they need the singleton
			// to exist.
			instance.ShowText(UIGameFeedbackType.DashInstruction, string.Empty);
		}

		public static void ShowKill()
		{
			instance.ShowText(UIGameFeedbackType.Kill, string.Empty);
		}

		public static void ShowPowerEaten(string powerEatenName)
		{
			instance.ShowText(UIGameFeedbackType.PowerEaten, powerEatenName);
		}

		public static void ShowHighestScorer ()
		{
			instance.ShowText(UIGameFeedbackType.HighestScorer, string.Empty);
		}

		public static void ScoreboardChange (string newPosition)
		{
			instance.ShowText(UIGameFeedbackType.ScoreboardChange, newPosition);
		}

		public static void LevelDown()
		{
			instance.ShowText(UIGameFeedbackType.LevelDown, string.Empty);
		}

		public static void LevelUp()
		{
			instance.ShowText(UIGameFeedbackType.LevelUp, string.Empty);
		}

		#endregion
	}
}
