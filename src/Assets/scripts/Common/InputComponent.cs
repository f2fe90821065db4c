/*
 * Reads the local player's input, sends throttled rotation and dash messages to the server, and
 * drives the camera's follow and zoom. The rotation angle comes from the mobile input controller
 * picked at enable time, which calls back into GetAngleFromDelta and SendAngleCalculationUpdate.
 * Dash buttons only set flags, which the send tick consumes. The fixed tick advances the mobile
 * input and then smooths camera zoom and position toward the player.
 */
using Client;

using UnityEngine;

namespace Common
{
	/// <summary>
	/// Player input for local & remote player instances. Controls/Inputs IPlayer instances.
	/// </summary>
	[RequireComponent(typeof(PlayerComponent))]
	public sealed class InputComponent : MonoBehaviour, ITickListener, IFixedTickListener
	{
		[SerializeField]
		[Range(1f, 99f)]
		private float _startZoom = 5f;

		[SerializeField]
		[Range(2f, 100f)]
		private float _maxZoom = 10f;

		[SerializeField]
		[Range(.1f, 20f)]
		private float _camSpeed = 5f;

		[SerializeField]
		[Range(.1f, 10f)]
		[Tooltip("Approximately the time it will take to reach the target. A smaller value will reach the target faster.")]
		private float _zoomSmoothTime = 2f;

		[SerializeField]
		[Range(1f, 10f)]
		private float _zoomMaxSpeed = 5f;

		[Header("Non-Mobile")]

		[SerializeField]
		[Range(1, 255)]
		private byte _keysRotateSpeed = 15;

		private readonly PlayerMouseUpMessage _mouseUpMessage = new PlayerMouseUpMessage();
		private readonly PlayerRotationMessage _rotateMessage = new PlayerRotationMessage();
		private readonly PlayerMouseDownMessage _mouseDownMessage = new PlayerMouseDownMessage();

		[Header("Mobile - Direction Pointer")]

		[SerializeField]
		[Range(.00001f, .01f)]
		[Tooltip("How much of the actual screen distance between start touch position and current touch position is used (in percentage).")]
		private float _pointerDeltaFactor = .0075f;

		[SerializeField]
		[Tooltip("Minimum pointer distance from the player.")]
		private float _minPointerDistance = 1f;

		[SerializeField]
		[Tooltip("How fast the pointer smoothly moves around.")]
		private float _pointerMoveSpeed = 5f;

		[SerializeField]
		[Tooltip("How fast the pointer smoothly rotates.")]
		private float _pointerRotateSpeed = 30f;

		[SerializeField]
		[Tooltip("How many times faster the pointer moves when disappearing out of the screen")]
		private float _pointerDisappearSpeedFactor = 2f;

		private ClientController _client;
		private float _zoomVelocity;
		private IPlayer _player;
		private float _nextSend;
		private bool _mouseDown;
		private bool _mouseUp;
		private Camera _cam;
		private float _sendFrequency;
		private MobileInputController _mobileInput;

		public float pointerDeltaFactor => _pointerDeltaFactor;

		public float minPointerDistance => _minPointerDistance;

		public float pointerMoveSpeed => _pointerMoveSpeed;

		public float pointerRotateSpeed => _pointerRotateSpeed;

		public float pointerDisappearSpeedFactor => _pointerDisappearSpeedFactor;

		private void Awake()
		{
			_player = GetComponent<IPlayer>();
			// Seconds between sends; a send rate of 20 gives 0.05 s.
			_sendFrequency = 1f / _player.sendRate;
		}

		private void OnEnable()
		{
			_cam = Camera.main;
			_client = ClientController.instance;

			MobileHUD.instance.Subscribe(OnDashButtonDown, OnDashButtonUp);

			_mobileInput = MobileInputFactory.Get(_player, this, _cam);
		}

		private void OnDashButtonUp(UnityEngine.EventSystems.PointerEventData obj) => _mouseUp = true;

		private void OnDashButtonDown(UnityEngine.EventSystems.PointerEventData obj) => _mouseDown = true;

		void ITickListener.Tick()
		{
			if (_player.isDead || !_client.connected)
				return;

			var now = Time.timeSinceLevelLoad;
			// Throttles input to at most one batch per send interval.
			if (now < _nextSend)
				return;

			_nextSend = now + _sendFrequency;

			// No rotation is sent while the spinning power is active.
			if (!_player.powers.spinning)
				SendRotationUpdate();

			// Mouse down wins if both flags are set; the pending mouse up is sent on the next send
			// tick.
			if (_mouseDown)
			{
				_player.lastDash = Time.timeSinceLevelLoad;

				_mouseDown = false;
				_client.Send(_mouseDownMessage, ChannelType.Unreliable);
			}
			else if (_mouseUp)
			{
				_player.lastDash = Time.timeSinceLevelLoad;

				_mouseUp = false;
				_client.Send(_mouseUpMessage, ChannelType.Unreliable);
			}
		}

		private void SendRotationUpdate()
		{
			_mobileInput.SendRotationUpdate();
		}

		public void SendAngleCalculationUpdate(Vector2 delta, float angle)
		{
			if (delta.sqrMagnitude > Mathf.Epsilon)
			{
				// Converts degrees to the byte rotation unit and rounds it before sending.
				var byteAngle = (byte)Mathf.RoundToInt(angle * Constants.DegreeToRotation);
				// The local rotation is set at once, so it does not wait for the server echo.
				_rotateMessage.rotation = _player.rotation = byteAngle;
				_client.Send(_rotateMessage, ChannelType.StateUpdate);
			}
		}

		public float GetAngleFromDelta(Vector2 delta)
		{
			// Screen y points down here, so a delta straight up (0, -1) gives atan2 = -90°,
			// negated to 90, minus 90, giving 0°. A delta to the right (1, 0) gives -90°, which is
			// wrapped to 270°.
			var angle = -Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg - 90f;
			if (_player.powers.reverseControls)
				angle += 180f;

			// adjust so we are always in [0, 360]
			if (angle < 0f)
			{
				angle += 360f;
			}
			else if (angle > 360f)
			{
				angle -= 360f;
			}

			return angle;
		}

		void IFixedTickListener.FixedTick()
		{
			// Runs before the camera check, so the pointer still updates without a camera.
			_mobileInput.Tick();

			if (_cam == null)
				return;

			var viewRect = _player.viewRect;

			var shortSide = Mathf.Min(viewRect.size.x, viewRect.size.y);
			// The orthographic size is half the view height, so it is capped at half the shorter
			// side of the player's view.
			var maxPlayerZoom = Mathf.Min(_maxZoom, shortSide * .5f);

			// zoom out as we are moving faster
			var zoom = maxPlayerZoom;
			if (!_player.isDead)
				zoom = Mathf.Min(maxPlayerZoom, _startZoom + _player.sync.speed / _player.sync.maxSpeed * maxPlayerZoom);

			if (_cam.orthographicSize != zoom)
				_cam.orthographicSize = Mathf.SmoothDamp(_cam.orthographicSize, zoom, ref _zoomVelocity, _zoomSmoothTime, _zoomMaxSpeed);

			var playerPos = _player.position;
			var currentPos = _cam.transform.position;
			// Follows only x and y and keeps the camera's own z depth.
			if (currentPos.x != playerPos.x || currentPos.y != playerPos.y)
				_cam.transform.position = Vector3.Lerp(currentPos, new Vector3(playerPos.x, playerPos.y, currentPos.z), Time.fixedDeltaTime * _camSpeed);
		}
	}
}
