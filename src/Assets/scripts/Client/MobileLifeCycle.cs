/*
 * Persistent singleton that records the real time when the app is paused or loses focus and checks
 * it when the app returns. After an absence longer than _maxUnfocusedTime it loads the menu scene,
 * or asks the existing menu to reconnect if the menu is already loaded.
 */
using Common;
using UnityEngine;

namespace Client
{
    public sealed class MobileLifeCycle : SingletonMonoBehaviour<MobileLifeCycle>
    {
        [SerializeField] private float _maxUnfocusedTime = 15f;

        private bool  _resuming;
        private float _lastFocus;

        private void OnEnable()
        {
            DontDestroyOnLoad(gameObject);
        }

        #region Life Cycle

        private void OnApplicationPause(bool pause)
        {
            if(pause)
            {
                _lastFocus = Time.realtimeSinceStartup;
                _resuming = false;
            }
            else Resume();
        }

        private void OnApplicationFocus(bool focus)
        {
            if(!focus)
            {
                _lastFocus = Time.realtimeSinceStartup;
                _resuming = false;
            }
            else Resume();
        }

        private void Resume()
        {
            // Pause and focus both report a return; once the first has acted, the second is
            // ignored until the app leaves again.
            if(_resuming) return;

            // The real-time clock is used so that time spent away counts toward the limit.
            float current = Time.realtimeSinceStartup;

            float dif = current - _lastFocus;

            // wait till we've been away a while
            if(dif > _maxUnfocusedTime)
            {
                _lastFocus = current;
                _resuming = true;

                // reset to menu
                if(!Menu.MenuHelper.LoadMenu()) Menu.MenuController.instance.Reconnect();
            }
        }

        #endregion
    }
}
