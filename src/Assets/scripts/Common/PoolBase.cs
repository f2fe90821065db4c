using System.Collections.Generic;
using UnityEngine;
namespace Common
{
	public class PoolBase<T> where T : IPooled
	{
		readonly GameObject _prefab;
		readonly Transform _host;
		// First in, first out: an object returned is reused last, so a point eaten and one spawned at once are not the
		// same object (ServerPlayerController tells the new points in a view from the old ones by reference).
		readonly Queue<T> _inactive = new Queue<T>();
		uint _lastId;

		public PoolBase(GameObject prefab, GameObject host, int initialInstanceCount)
		{
			_prefab = prefab;
			_host = host.transform;
			for (var i = 0; i < initialInstanceCount; i++)
			{
				_inactive.Enqueue(Create());
			}
		}

		// The copy is made from the prefab switched off, so it stays inactive and runs nothing until Get.
		T Create()
		{
			var prefabActive = _prefab.activeSelf;
			_prefab.SetActive(false);
			var instance = Object.Instantiate(_prefab, Vector3.zero, Quaternion.identity, _host);
			_prefab.SetActive(prefabActive);
			return instance.GetComponent<T>();
		}

		public T Get(Vector2 position)
		{
			return Get(position, Quaternion.identity);
		}

		public T Get(Vector2 position, Quaternion rotation)
		{
			var item = _inactive.Count > 0 ? _inactive.Dequeue() : Create();
			item.id = ++_lastId;
			item.position = position;
			item.transform.rotation = rotation;
			item.active = true;
			return item;
		}

		public void Return(T item)
		{
			item.PoolReset();
			item.active = false;
			_inactive.Enqueue(item);
		}
	}
}
