using Common;
using UnityEngine;

namespace Client {
	// The player's options, kept in PlayerPrefs.
	public static class OptionsHelper {
		private const string _playerName = "PlayerName";
		private const string _showNameFields = "ShowNameFields";
		private const string _highQualityGraphics = "HighQualityGraphics";
		private const string _showSpeedTrails = "ShowSpeedTrails";
		private const string _dashMode = "DashMode";
		private const string _mobileInputModel = "MobileInputModel";
		private const string _skinType = "SkinType";

		public static string GetPlayerName() {
			return PlayerPrefs.GetString(_playerName, string.Empty);
		}

		public static void SetPlayerName(string name) {
			PlayerPrefs.SetString(_playerName, name);
		}

		public static bool HasSetShowNameFields() {
			return PlayerPrefs.HasKey(_showNameFields);
		}

		public static bool GetShowNameFields() {
			return GetBool(_showNameFields);
		}

		public static void SetShowNameFields(bool show) {
			SetBool(_showNameFields, show);
		}

		public static void SetShowNameFieldsAndUpdate(bool show) {
			SetShowNameFields(show);
			UpdateListeners();
		}

		public static bool HasSetHighQualityGraphics() {
			return PlayerPrefs.HasKey(_highQualityGraphics);
		}

		public static bool GetHighQualityGraphics() {
			return GetBool(_highQualityGraphics);
		}

		public static void SetHighQualityGraphics(bool high) {
			SetBool(_highQualityGraphics, high);
		}

		public static void SetHighQualityGraphicsAndUpdate(bool high) {
			SetHighQualityGraphics(high);
			UpdateListeners();
		}

		public static bool HasSetShowSpeedTrails() {
			return PlayerPrefs.HasKey(_showSpeedTrails);
		}

		public static bool GetShowSpeedTrails() {
			return GetBool(_showSpeedTrails);
		}

		public static void SetShowSpeedTrails(bool show) {
			SetBool(_showSpeedTrails, show);
		}

		public static void SetShowSpeedTrailsAndUpdate(bool show) {
			SetShowSpeedTrails(show);
			UpdateListeners();
		}

		public static bool HasSetDashMode() {
			return PlayerPrefs.HasKey(_dashMode);
		}

		public static DashMode GetDashMode() {
			return (DashMode)PlayerPrefs.GetInt(_dashMode, (int)DashMode.Default);
		}

		public static void SetDashMode(bool spring) {
			PlayerPrefs.SetInt(_dashMode, (int)(spring ? DashMode.SpringDash : DashMode.Default));
		}

		public static bool HasSetMobileInputModel() {
			return PlayerPrefs.HasKey(_mobileInputModel);
		}

		public static MobileInputType GetMobileInputModel() {
			return (MobileInputType)PlayerPrefs.GetInt(_mobileInputModel, (int)MobileInputType.DirectionPointer);
		}

		public static void SetMobileInputModel(int model) {
			PlayerPrefs.SetInt(_mobileInputModel, model);
		}

		public static bool HasSetSkinType() {
			return PlayerPrefs.HasKey(_skinType);
		}

		public static SkinType GetSkinType() {
			return (SkinType)PlayerPrefs.GetInt(_skinType, (int)SkinType.Default);
		}

		public static void SetSkinType(byte skin) {
			PlayerPrefs.SetInt(_skinType, skin);
		}

		private static bool GetBool(string key) {
			return PlayerPrefs.GetInt(key, 1) == 1;
		}

		private static void SetBool(string key, bool value) {
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}

		private static void UpdateListeners() {
			foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) {
				(behaviour as IOptionsUpdateListener)?.OnOptionsUpdate();
			}
		}
	}
}
