/*
 * Singleton that writes connection status strings into the TextMeshPro text on its own object. The
 * text is cached in Awake, after the base singleton setup.
 */
using Common;
using TMPro;
using UnityEngine;

namespace Client {
    public sealed class ConnectMessageHandler : SingletonMonoBehaviour<ConnectMessageHandler>
    {
		private TextMeshProUGUI _text;

		protected override void Awake() {
			base.Awake();
			_text = GetComponent<TextMeshProUGUI>();
		}

		public void ShowText(string text) {
			_text.text = text;
		}
    }
}
