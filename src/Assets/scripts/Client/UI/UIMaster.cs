/*
 * Single Update loop for the UI. Awake gathers every ITickListener under this object once, and
 * Update calls Tick on each of them every frame. ToggleGameUI shows or hides the in-game HUD
 * singletons together, and clears game feedback when hiding.
 */
using UnityEngine;

using Common;

namespace Client
{
    public sealed class UIMaster : MonoBehaviour
    {
        private ITickListener[] _tickListeners;

        private void Awake()
        {
            // Passing true includes inactive children, so their Tick still runs while hidden;
            // listeners added after Awake are never ticked.
            _tickListeners = GetComponentsInChildren<ITickListener>( true );
        }

        private void Update()
        {
            for ( int i = 0, listenLength = _tickListeners.Length; i < listenLength; ++i )
            {
                _tickListeners[i].Tick();
            }
        }

        public static void ToggleGameUI( bool toggle )
        {
            ScoreboardUIController.instance.gameObject.SetActive( toggle );
            MinimapUIController.instance.gameObject.SetActive( toggle );
            PowersUIController.instance.gameObject.SetActive( toggle );
            XPBarUI.instance.gameObject.SetActive( toggle );

            if ( !toggle )
            {
                GameFeedbackUI.Clear();
            }

            if ( !toggle )
            {
                MobileHUD.instance.Deactivate( false );
            }
            else
            {
                MobileHUD.instance.Activate();
            }
        }
    }
}
