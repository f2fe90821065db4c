/*
 * Serializable pairing of a prefab type with its prefab, plus an equality comparer that compares
 * PrefabType values directly and hashes them by their integer value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Client {
	[Serializable]
	public class PrefabSetup {
		public PrefabType type;
		/// <summary>
		/// Keeps data saved under the old field name _prefab.
		/// </summary>
		[FormerlySerializedAs("_prefab")]
		public GameObject prefab;
	}

	public class PrefabTypeComparer : IEqualityComparer<PrefabType> {
		public bool Equals(PrefabType x, PrefabType y) {
			return x == y;
		}

		public int GetHashCode(PrefabType obj) {
			return (int)obj;
		}
	}
}
