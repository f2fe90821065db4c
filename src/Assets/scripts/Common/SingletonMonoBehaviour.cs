/*
 * Keeps the first awakened instance of T in a static property; any later instance destroys its
 * whole GameObject in Awake, so subclasses that override Awake must call the base version.
 */
using UnityEngine;

namespace Common
{
	[DisallowMultipleComponent]
	public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
	{
		public static T instance { get; private set; }

		protected SingletonMonoBehaviour()
		{
		}

		protected virtual void Awake()
		{
			if (instance != null)
			{
				Destroy(gameObject);
				return;
			}
			instance = (T)this;
		}
	}
}
