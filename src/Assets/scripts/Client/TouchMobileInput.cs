/*
 * Steers the player toward the first active touch that is not on a HUD button, by sending the
 * angle from the player's screen position to that touch.
 */
using Common;

using UnityEngine;

namespace Client
{
	/// <summary>
	/// Classic agario-like input. The player directly follows your touch position.
	/// </summary>
	public class TouchMobileInput : MobileInputController
	{
		public TouchMobileInput(IPlayer player, InputComponent input, Camera cam) : base(player, input, cam)
		{
		}

		public override void SendRotationUpdate()
		{
			var count = Input.touchCount;
			if (count > 0)
			{
				var hud = MobileHUD.instance;
				for (var i = 0; i < count; i++)
				{
					var touch = Input.GetTouch(i);
					if (touch.phase == TouchPhase.Ended)
						continue;

					if (hud.IsPointerIdButtonClick(touch.fingerId))
						continue;

					var pos = touch.position;
					// Both the touch and the player's screen point get their y flipped, so the
					// delta is measured in one top-down frame.
					pos.y = Screen.height - pos.y;

					var cPos = (Vector2)_cam.WorldToScreenPoint(_player.position);
					cPos.y = Screen.height - cPos.y;

					var delta = pos - cPos;
					if (delta.sqrMagnitude > Mathf.Epsilon)
					{
						var angle = _input.GetAngleFromDelta(delta);
						_input.SendAngleCalculationUpdate(delta, angle);
					}

					// Only the first eligible touch steers; later touches are ignored.
					break;
				}
			}
		}

		public override void Tick()
		{
		}
	}
}
