/*
 * Runs the main menu. On enable it fills each toggle from saved options, saving a default the
 * first time (true, except spring dash, which defaults to false), and hooks each toggle to save
 * its changes. It also picks the first configured server, lets a geolocation lookup replace that
 * choice, and starts loading the Client scene. The play and skin buttons stay disabled until the
 * scene is ready, through EnablePlayButton. Pressing play saves the name and settings and connects
 * to the chosen server, passing OnConnected and UnloadMenu as callbacks. The back button closes
 * the options panel first, then the skin panel, and otherwise quits.
 */
using System.Collections.Generic;
using Common;
using MEC;
using TMPro;
using UnityEngine;

namespace Client.Menu
{
    public sealed class MenuController : Common.SingletonMonoBehaviour<MenuController>
    {
        [SerializeField] private TextMeshProUGUI _connectMessageText;

        private string _serverIp;
        private int    _serverPort;
        private bool   _loadingClient;

        private bool _pressedPlay;
        private int  _skinIndex;

        [Space, SerializeField] private MobileReferences _mobileReferences = new MobileReferences();

        private void OnEnable()
        {
            _connectMessageText.text = "Loading";

            _mobileReferences.parentPanel.gameObject.SetActive(true);

            // This limit of 24 matches the Truncate(24) applied in OnPlayButton, so typed and
            // stored names agree in length.
            _mobileReferences.nameField.characterLimit = 24;

            string name = OptionsHelper.GetPlayerName();
            if (!string.IsNullOrEmpty(name)) _mobileReferences.nameField.text = name;

            // Each option follows the same pattern: read the saved value if one exists, otherwise
            // show the default and save it so later reads find it.
            if (OptionsHelper.HasSetShowNameFields())
            {
                _mobileReferences.playerNames.isOn = OptionsHelper.GetShowNameFields();
            }
            else
            {
                _mobileReferences.playerNames.isOn = true;

                OptionsHelper.SetShowNameFields(true);
            }

            _mobileReferences.playerNames.AddOnValueChangedListener(OptionsHelper.SetShowNameFieldsAndUpdate);

            if (OptionsHelper.HasSetHighQualityGraphics())
            {
                _mobileReferences.graphicsQuality.isOn = OptionsHelper.GetHighQualityGraphics();
            }
            else
            {
                _mobileReferences.graphicsQuality.isOn = true;

                OptionsHelper.SetHighQualityGraphics(true);
            }

            _mobileReferences.graphicsQuality.AddOnValueChangedListener(OptionsHelper.SetHighQualityGraphicsAndUpdate);

            if (OptionsHelper.HasSetShowSpeedTrails())
            {
                _mobileReferences.showSpeedTrails.isOn = OptionsHelper.GetShowSpeedTrails();
            }
            else
            {
                _mobileReferences.showSpeedTrails.isOn = true;

                OptionsHelper.SetShowSpeedTrails(true);
            }

            _mobileReferences.showSpeedTrails.AddOnValueChangedListener(OptionsHelper.SetShowSpeedTrailsAndUpdate);

            // The toggle is on only when the saved mode is SpringDash; on first run it is off and
            // false is saved.
            if (OptionsHelper.HasSetDashMode())
                _mobileReferences.springDashMode.isOn = OptionsHelper.GetDashMode() == Common.DashMode.SpringDash;
            else
            {
                _mobileReferences.springDashMode.isOn = false;
                OptionsHelper.SetDashMode(false);
            }

            _mobileReferences.springDashMode.AddOnValueChangedListener(OptionsHelper.SetDashMode);

            _mobileReferences.playButton.AddOnClickListener(OnPlayButton);
            _pressedPlay = false;

            // set initial server and port
            ServerAddress serverAddress = Common.Constants.serverOptions[0];
            // The first server is the fallback; if play is pressed before the lookup callback
            // arrives, this address is the one used.
            _serverIp = serverAddress.serverIp;
            _serverPort = serverAddress.serverPort;

            // get closest server
            GeolocationHelper.GetBestServer(this, Common.Constants.serverOptions, addr =>
            {
                _serverIp = addr.serverIp;
                _serverPort = addr.serverPort;
            });

            _mobileReferences.skinButton.AddOnClickListener(ShowSkinSelection);

            // DelayedClientLoad disables play and skin until the scene is ready, and MobileInit
            // ends by hiding the options panel.
            DelayedClientLoad();
            MobileInit();
        }

        private void ShowSkinSelection()
        {
            _mobileReferences.parentPanel.gameObject.SetActive(false);

            SkinSelectionHandler.instance.ToggleSkinPanel(true);
        }

        public void HideSkinSelection() { _mobileReferences.parentPanel.gameObject.SetActive(true); }

        private void MobileInit()
        {
            // On means DirectionPointer and off means Touch; the first-run default is
            // DirectionPointer.
            if (OptionsHelper.HasSetMobileInputModel())
                _mobileReferences.mobileInputToggle.isOn = OptionsHelper.GetMobileInputModel() == MobileInputType.DirectionPointer;
            else
            {
                _mobileReferences.mobileInputToggle.isOn = true;

                OptionsHelper.SetMobileInputModel((int)MobileInputType.DirectionPointer);
            }

            _mobileReferences.mobileInputToggle.AddOnValueChangedListener(enabled =>
            {
                OptionsHelper.SetMobileInputModel((int)(enabled ? MobileInputType.DirectionPointer : MobileInputType.Touch));
            });

            _mobileReferences.optionsButton.AddOnClickListener(() =>
            {
                ToggleOptions(true);
            });

            _mobileReferences.optionsBackButton.AddOnClickListener(() =>
            {
                ToggleOptions(false);
            });

            // The menu starts with options hidden and the menu panel and connect text shown.
            ToggleOptions(false);
        }

        private void ToggleOptions(bool toggle)
        {
            _mobileReferences.optionsPanel.gameObject.SetActive(toggle);
            _mobileReferences.menuPanel.gameObject.SetActive(!toggle);

            _connectMessageText.gameObject.SetActive(!toggle);
        }

        public void OnMobileBackButton()
        {
            if (_mobileReferences.optionsPanel.gameObject.activeSelf) ToggleOptions(false);

            else if (SkinSelectionHandler.instance.showing) SkinSelectionHandler.instance.ToggleSkinPanel(false);

            else Application.Quit();
        }

        private void DelayedClientLoad()
        {
            // The guard keeps a second load coroutine from starting while one is still running.
            if (_loadingClient) return;

            _loadingClient = true;
            Timing.RunCoroutine(DelayedClientLoadCoroutine());
        }

        private IEnumerator<float> DelayedClientLoadCoroutine()
        {
            // Both buttons stay disabled for the whole load. LoadClient calls EnablePlayButton
            // either at once, if the Client scene is present, or after the async load finishes.
            _mobileReferences.playButton.interactable = _mobileReferences.skinButton.interactable = false;

            yield return 0f;

            MenuHelper.LoadClient(EnablePlayButton);

            yield return 0f;

            _loadingClient = false;
        }

        /// <summary>
        /// Does nothing without a client controller. Play stays disabled until Connect calls
        /// EnablePlayButton.
        /// </summary>
        public void Reconnect()
        {
            if (ClientController.instance == null) return;

            _connectMessageText.text = "Reconnecting";

            _mobileReferences.playButton.interactable = false;

            ClientController.instance.Connect(EnablePlayButton, UnloadMenu);
        }

        /// <summary>
        /// Clearing _pressedPlay here lets play work again after a reconnect or a scene load.
        /// </summary>
        private void EnablePlayButton()
        {
            _mobileReferences.playButton.interactable = _mobileReferences.skinButton.interactable = true;
            _pressedPlay = false;

            _connectMessageText.text = "Ready";
        }

        private void UnloadMenu() { MenuHelper.UnloadMenu(); }

        #region Play

        private void OnConnected()
        {
            _connectMessageText.text = "Connected";

            ClientController.instance.SendNameMessage();
        }

        public void OnPlayButton()
        {
            // Blocks repeated presses until EnablePlayButton clears the flag.
            if (_pressedPlay) return;

            _pressedPlay = true;

            // send player name
            string name = _mobileReferences.nameField.text.Trim().Truncate(24);

            // Name, name fields and graphics are saved here; speed trails, dash mode and input
            // model are already saved by their listeners.
            OptionsHelper.SetPlayerName(name);
            OptionsHelper.SetShowNameFields(_mobileReferences.playerNames.isOn);
            OptionsHelper.SetHighQualityGraphics(_mobileReferences.graphicsQuality.isOn);

            _connectMessageText.text = "Connecting";

            ClientController.instance.Connect(_serverIp, _serverPort, OnConnected, UnloadMenu);
        }

        #endregion
    }
}
