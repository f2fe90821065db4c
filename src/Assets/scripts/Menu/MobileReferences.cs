/*
 * Groups the menu UI references that MenuController wires up; being serializable, they appear as
 * one nested block in the inspector. ToggleOptions swaps optionsPanel with menuPanel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Client.Menu
{
	[Serializable]
	public class MobileReferences
	{
		public RectTransform menuPanel;

		public RectTransform parentPanel;

		public TMP_InputField nameField;

		public Toggle playerNames;
		public Toggle graphicsQuality;
		public Toggle showSpeedTrails;
		public Toggle springDashMode;

		public Button playButton;

		[Header("Skins")]
		public Button skinButton;

		[Header("Mobile")]
		public Toggle mobileInputToggle;

		public RectTransform optionsPanel;
		public Button optionsButton;
		public Button optionsBackButton;
    }
}
