/*
 * Moves an obstacle around Constants.mapCenter on a circle whose radius is its distance from the
 * center when it is enabled, with the angle driven by time. When a ClientController singleton
 * exists, time is shifted by its timeCompensation and the obstacle also spins; small gaps to the
 * target are closed by lerping and large ones are snapped.
 */
using Client;
using UnityEngine;

namespace Common
{
	public sealed class ObstacleMover : MonoBehaviour {
		private ClientController _client;

		[SerializeField, Range(-9.99f, 9.99f)]
		private float _speed = 5f;
		
		[SerializeField, Range(-999f, 999f)]
		private float _rotationSpeed = 150f;
		[SerializeField]
		private float _correctionDistance = 1.5f;

		private float _radius;
		private float _rot;

		private void OnEnable()
		{
			_client = SingletonMonoBehaviour<ClientController>.instance;

			_radius=((Vector2)transform.position - Constants.mapCenter).magnitude;
		}

		void FixedUpdate () {
			float time=Time.timeSinceLevelLoad;
			
			if (_client != null)
			{	
				// drive this game logic from the client's perception of time
				time += _client.timeCompensation;

				// spin
				_rot += _rotationSpeed * Time.fixedDeltaTime;
				transform.rotation=Quaternion.AngleAxis(_rot,Vector3.forward);
			}

			// calculate new position
			float mult=_speed * Time.fixedDeltaTime;
			// mult = _speed * fixedDeltaTime, for example 5 * 0.02 = 0.1, so the angle is time *
			// 0.1 radians; a negative speed reverses the direction.
			Vector2 newPosition=Constants.mapCenter+new Vector2(Mathf.Sin(time*mult),Mathf.Cos(time*mult))*_radius;
			
			Vector2 position=transform.position;
			
			// clamp large movement
			if((position-newPosition).sqrMagnitude>_correctionDistance*_correctionDistance)
			{
				transform.position=newPosition;
			}
			else
			{
				transform.position=Vector2.Lerp(position,newPosition,Mathf.Abs(mult));
			}
		}
	}
}
