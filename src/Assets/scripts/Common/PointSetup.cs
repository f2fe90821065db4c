/*
 * Inspector-serializable pairing of a point type with its prefab.
 */
using UnityEngine;

namespace Common
{
    [System.Serializable]
    public struct PointSetup
    {
        public PointType pointType;
        public GameObject prefab;
    }
}
