using Common;

using UnityEngine;

namespace Client
{
	/// <summary>
	/// Lowest input delay. Touch input position gets calculated relatively to the first touch point. The pointer/arrow
	/// bound to the player will always follow the relative touch position to the actual player on screen.
	/// </summary>
	public sealed class DirectionPointerMobileInput : MobileInputController
	{
		/// <summary>
		/// The screen rect is padded by 100 px on every side, so a disappearing pointer keeps
		/// moving until it is fully off-screen. It is sized once, when this object is built.
		/// </summary>
		private readonly Rect _screenRect = new Rect(-100f, -100f, Screen.width + 200f, Screen.height + 200f);

		private Vector2 _directionPointerTargetPos;
		private Quaternion _directionPointerTargetRot;
		private Vector2 _firstTouchPos;
		private bool _touchDown;

		public DirectionPointerMobileInput(IPlayer player, InputComponent input, Camera cam) : base(player, input, cam)
		{
			MobileHUD.instance.directionPointer.gameObject.SetActive(true);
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

					// Touches on HUD buttons, such as dash, never steer.
					if (hud.IsPointerIdButtonClick(touch.fingerId))
						continue;

					var pos = touch.position;
					var screenHeight = Screen.height;
					pos.y = screenHeight - pos.y;

					// The first touch only records an anchor, and nothing is sent on that tick.
					// Later directions are measured from this anchor, not from the player.
					if (!_touchDown)
					{
						hud.SetDirectionPointerColor(_player.playerColor);

						_touchDown = true;
						_firstTouchPos = pos;
						return;
					}

					var pt = _player.transform;
					var delta = pos - _firstTouchPos;
					var mag = delta.magnitude;
					if (mag > Mathf.Epsilon)
					{
						var angle = _input.GetAngleFromDelta(delta);
						_input.SendAngleCalculationUpdate(delta, angle);

						// The pointer distance is at least 1 × (scale + minimum distance) and
						// grows linearly with drag. Example: a 200 px drag × 0.0075 gives 1.5
						// times that distance.
						var pointerScreenPos = _cam.WorldToScreenPoint(_player.position + delta / mag *
							// multiply by magnitude to have consistent scaling behaviour
							// +100% cursor screen space distance movement => +100% cursor player distance 
							(Mathf.Max(1f, mag * _input.pointerDeltaFactor) * (pt.localScale.x + _input.minPointerDistance)));

						_directionPointerTargetPos = new Vector2(pointerScreenPos.x, screenHeight - pointerScreenPos.y);
						_directionPointerTargetRot = Quaternion.AngleAxis(angle - 90f, Vector3.forward);
					}
					else
					{
						// move pointer to target position
						_directionPointerTargetPos = _cam.WorldToScreenPoint(pt.position + pt.up * (pt.localScale.x + _input.minPointerDistance));

						// same "legacy" rotation code we used when we were still able to dynamically rotate the player
						_directionPointerTargetRot = Quaternion.AngleAxis((_player.rotation * Constants.RotationToDegree) - 90f, Vector3.forward);
					}

					// stop at first touch
					return;
				}
			}

			// Lifting every finger resets the anchor, so the next touch starts a new one.
			if (_touchDown)
			{
				// reset when no touch input 
				_touchDown = false;
			}
		}

		public override void Tick()
		{
			var rt = MobileHUD.instance.directionPointer.rectTransform;
			if (_touchDown)
			{
				// point towards pointer position while touching down
				rt.rotation = _directionPointerTargetRot;
				// While touching, the pointer eases toward its target. After release it slides
				// away from the player along the last target direction until it leaves the padded
				// rect.
				rt.position = Vector2.Lerp(rt.position, _directionPointerTargetPos, Time.deltaTime * _input.pointerMoveSpeed);
			}
			else if (_screenRect.Contains(rt.position))
			{
				// disappear slowly outwards from screen
				var vec = (Vector2)_cam.WorldToScreenPoint(_player.position);
				// This step has no deltaTime, so the speed is per call. InputComponent calls it
				// once per fixed step.
				rt.position += (Vector3)(_directionPointerTargetPos - vec).normalized * _input.pointerMoveSpeed * _input.pointerDisappearSpeedFactor;
			}
		}
	}
}
