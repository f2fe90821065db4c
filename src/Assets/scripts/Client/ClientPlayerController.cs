using UnityEngine;
using Common;

namespace Client
{
    /// <summary>
    /// Client-side view of a player: keeps its floating name label in step with death, warps and
    /// invisibility, and deactivates remote players that stop getting updates.
    /// </summary>
    [RequireComponent(typeof(IPlayer))]
    public sealed class ClientPlayerController : MonoBehaviour, IPlayerEatenListener, IFixedTickListener, IWarpListener, IPlayerInvisibleListener
    {
        // since clients aren't guaranteed to get all packets get them all (missed last one = missed finish animation)
        // use this time as a threshold and use it along with last update to figure out whether we missed that last message or not
        [SerializeField, Range(0.1f, 10f), Tooltip("Time (in seconds) that must pass since last update before a player is deactivated on clients")]
        private float _deactivationThreshold = 3f;

        private IPlayer          _player;
        private NameTextField    _nameField;

        public string playerName => _player.playerName;
        public Vector2 position => _player.position;
        
        public NameTextField nameTextField { get { return _nameField; } set { _nameField = value; } }

        private void Awake() { _player = GetComponent<IPlayer>(); }

        private void OnEnable()
        {
            var showFields = OptionsHelper.GetShowNameFields();
            // A label is only requested when names are shown, the player has a name and none is
            // held yet, so re-enabling never takes a second one.
            if(showFields && !string.IsNullOrEmpty(_player.playerName) &&
               _nameField == null)
                _nameField = NameTextFieldManager.instance.Get(this);
        }

        private void OnDisable()
        {
            if(_nameField != null && _nameField != default(NameTextField)) _nameField.Deactivate();
        }

        void IFixedTickListener.FixedTick()
        {
            // Dead and local players are never timed out; only living remote players are checked.
            if(_player.isDead || _player.isLocal) return;

            // With the default threshold of 3, a player last updated at 10.0 is deactivated on the
            // first tick after 13.0.
            float time = Time.timeSinceLevelLoad;

            // if we haven't gotten an update in a little while, assume we missed one and deactivate
            if(time - _player.lastUpdate > _deactivationThreshold) _player.active = false;
        }

        public void SetName(string name)
        {
            var showFields = OptionsHelper.GetShowNameFields();

            if(!showFields) return;

            if(!string.IsNullOrEmpty(name))
            {
                // An existing label is re-initialized rather than taking another one from the
                // manager.
                if(_nameField == null)
                    _nameField = NameTextFieldManager.instance.Get(this);
                else
                    _nameField.Initialize(this);
            }
        }

        #region Listener Interfaces

        void IPlayerEatenListener.OnEaten(Vector2 position, EatenType eatenType)
        {
            _player.powers.OnDeath();

            if(_nameField != null) _nameField.Deactivate();
        }

        void IWarpListener.OnWarp(Vector2 destination)
        {
            if(_nameField != null)
                _nameField.transform.position = destination;
        }

        void IPlayerInvisibleListener.OnInvisibility(bool invisible)
        {
            if(_nameField != null)
                _nameField.gameObject.SetActive(!invisible);
        }
        #endregion
    }
}
