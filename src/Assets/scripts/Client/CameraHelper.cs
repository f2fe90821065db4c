/*
 * While drunk, LateUpdate rolls the camera about its view axis by sin(time * _drunkSpeed) *
 * _drunkAngle degrees. With the defaults that swings ±10 degrees about every 4.2 seconds. Turning
 * drunk off resets the rotation at once.
 */
using Common;

using UnityEngine;

namespace Client
{
	// Sits on the player camera: sways it while the local player is drunk.
	[RequireComponent(typeof(Camera))]
	public sealed class CameraHelper : SingletonMonoBehaviour<CameraHelper>
	{
		[SerializeField]
		[Range(0f, 45f)]
		private float _drunkAngle = 10f;

		[SerializeField]
		[Range(0.1f, 10f)]
		private float _drunkSpeed = 1.5f;

		private bool _drunk;

		public void ToggleDrunk(bool toggle)
		{
			_drunk = toggle;

			if (!toggle)
				transform.rotation = Quaternion.identity;
		}

		private void LateUpdate()
		{
			if (_drunk)
				transform.rotation = Quaternion.AngleAxis(Mathf.Sin(Time.timeSinceLevelLoad * _drunkSpeed) * _drunkAngle, Vector3.forward);
		}
	}
}
