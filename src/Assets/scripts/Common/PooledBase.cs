/*
 * Gives pooled objects the id, active flag and position that PoolBase sets in Get, backed by the
 * GameObject's active state and transform.
 */
using UnityEngine;
namespace Common
{
	public abstract class PooledBase : MonoBehaviour, IPooled
	{
		public uint id { get; set; }

		public bool active
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public abstract void PoolReset();
	}
}
