/*
 * Player pool; creation and reuse come from PoolBase.
 */
using UnityEngine;
namespace Common
{
	public sealed class PlayerPool : PoolBase<IPlayer>
	{
		public PlayerPool(GameObject prefab, GameObject host, int initialInstanceCount) : base(prefab, host, initialInstanceCount)
		{

		}
	}
}
