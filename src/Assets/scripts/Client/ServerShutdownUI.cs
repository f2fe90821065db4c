/*
 * Singleton overlay that starts hidden on Awake and is shown only when ShowShutdownMessage is
 * called, by toggling one serialized GameObject.
 */
using UnityEngine;

using Common;

namespace Client
{
    public sealed class ServerShutdownUI : SingletonMonoBehaviour<ServerShutdownUI>
    {
        [SerializeField]
        private GameObject _uiGameObject;

        protected override void Awake()
        {
            base.Awake();

            _uiGameObject.SetActive( false );
        }

        public void ShowShutdownMessage()
        {
            _uiGameObject.SetActive( true );
        }
    }
}
