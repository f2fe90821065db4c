/*
 * Shows a HUD slot for each active power of the local player, with an icon, the seconds left and a
 * stack count. AddPower either fills a free slot for a new power type or raises the stack of the
 * slot already showing that type. Tick refreshes the seconds left and frees the slot when a power
 * runs out. A slot is found again by matching its image sprite against the sprite configured for
 * the power type in _setup. A slot counts as free while its image is inactive.
 */
using Common;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Client
{
	[Serializable]
	public class PowerDisplaySetup
	{
		public Image image;
		public TextMeshProUGUI lifeLeft;
		public TextMeshProUGUI stack;

		private float _lifeLeftValue;
		private int _stackValue = 1;

		public void UpdateLifeLeft (float lifeLeft)
		{
			// Rewrites the text only when the whole-second part changes. Going from 4.2 to 3.9
			// writes "4", because F0 rounds.
			if ((int)lifeLeft != (int)_lifeLeftValue)
			{
				this.lifeLeft.text = lifeLeft.ToString("F0");
				_lifeLeftValue = lifeLeft;
			}
		}

		public void IncreaseStack ()
		{
			// Pre-increment, so the first extra copy shows "2".
			stack.text = (++_stackValue).ToString();
		}

		public void SetActive (bool active)
		{
			image.gameObject.SetActive(active);
			lifeLeft.gameObject.SetActive(active);
			stack.gameObject.SetActive(active);
			// The count resets on any toggle, so a reused slot starts counting from 1.
			_stackValue = 1;
		}
	}

	public sealed class PowersUIController : SingletonMonoBehaviour<PowersUIController>, ITickListener
	{
		/// <summary>
		/// Sized to the number of power types. Null entries are free.
		/// </summary>
		private IPower[] _powers;

		[SerializeField]
		private PowerDisplaySetup[] _uiSetup = new PowerDisplaySetup[2];

		[SerializeField]
		private PowerUISetup[] _setup = new PowerUISetup[2];

		void OnEnable ()
		{
			_powers = new IPower[PowerManager.powerTypes.Length];
			DeactivateUI();
		}
		
		void ITickListener.Tick()
		{
			for (int n = _powers.Length, i = 0; i < n; i++)
			{
				IPower power = _powers[i];

				if (power == null)
				{
					continue;
				}

				PowerDisplaySetup uiSetup = GetDisplaySetup(power.type);
				uiSetup.UpdateLifeLeft(power.lifeLeft);

				// The slot is hidden and the entry cleared in the same tick the life reaches zero.
				if (power.lifeLeft <= 0)
				{
					uiSetup.SetActive(false);
					_powers[i] = null;
				}
			}
		}

		private bool AddPowerUI(IPower power)
		{
			PowerType type = power.type;
			PowerUISetup powerUI = GetUISetup(type);

			if(powerUI == null || powerUI.sprite == null)
			{
				Helpers.DebugError(ToString(), " AddPowerUI() missing power UI setup for power of type == ", type.ToString());
				return false;
			}
			
			PowerDisplaySetup uiSetup = null;

			for (int i = 0; i < _uiSetup.Length; i++)
			{
				PowerDisplaySetup uip = _uiSetup[i];

				// The first slot with an inactive image is taken. If every slot is active, the
				// power gets no UI and false is returned.
				if (!uip.image.gameObject.activeSelf)
				{
					uiSetup = uip;
					break;
				}
			}
			if(uiSetup == null)
			{
				Helpers.DebugError(this + " AddPowerUI() could not find vacant UI setup?");
				return false;
			}

			Image image = uiSetup.image;
			image.gameObject.SetActive(true);
			image.sprite = powerUI.sprite;

			TextMeshProUGUI lifeText = uiSetup.lifeLeft;
			lifeText.gameObject.SetActive(true);
			// The stack text stays hidden here; AddPower turns it on when the same type arrives
			// again.
			lifeText.text = power.lifeLeft.ToString("F0");
			return true;
		}

		private void DeactivateUI()
		{
			for (int i = 0; i < _uiSetup.Length; i++)
			{
				_uiSetup[i].SetActive(false);
			}
		}

		private PowerDisplaySetup GetDisplaySetup (PowerType type)
		{
			PowerUISetup uiSetup = GetUISetup(type);

			if(uiSetup == null)
			{
				return null;
			}

			for (int i = 0; i < _uiSetup.Length; i++)
			{
				if(_uiSetup[i].image.sprite == uiSetup.sprite)
				{
					return _uiSetup[i];
				}
			}

			return null;
		}

		public PowerUISetup GetUISetup(PowerType type)
		{
			for (int i = 0; i < _setup.Length; i++)
			{
				if (_setup[i].type == type)
				{
					return _setup[i];
				}
			}
			
			return null;
		}

		public void AddPower(IPower power)
		{
			bool found = false;

			for (int n = _powers.Length, i = 0; i < n; i++)
			{
				IPower p = _powers[i];

				if (p == null)
				{
					continue;
				}

				if (p.type == power.type)
				{
					found = true;
					break;
				}
			}

			if(!found)
			{
				// The power is stored only after a slot was found for it.
				if (AddPowerUI(power)) _powers.Add(power);
				return;
			}

			PowerDisplaySetup uiSetup = GetDisplaySetup(power.type);
			TextMeshProUGUI stack = uiSetup.stack;

			if (!stack.gameObject.activeSelf)
			{
				stack.gameObject.SetActive(true);
			}

			uiSetup.IncreaseStack();
		}

		public void OnEaten()
		{
			// Hides the slots but keeps _powers, unlike ResetPowersUI, which also clears them.
			DeactivateUI();
		}

		public void ResetPowersUI()
		{
			DeactivateUI();
			_powers.Clear();
		}
	}

	[Serializable]
	public class PowerUISetup
	{
		public PowerType type;
		public Sprite sprite;
	}
}
