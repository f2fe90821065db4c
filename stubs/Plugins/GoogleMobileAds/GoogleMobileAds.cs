// Stand-in for Google Mobile Ads' GoogleMobileAds.Api (no ad network here): an interstitial "loads" at once,
// Show logs that it would show and uses the ad up, as a shown interstitial is.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public sealed class AdRequest
	{
		readonly List<string> _testDevices;

		AdRequest(List<string> testDevices) { _testDevices = testDevices; }

		public override string ToString() => "test devices: " + string.Join(", ", _testDevices);

		public sealed class Builder
		{
			readonly List<string> _testDevices = new List<string>();

			public Builder AddTestDevice(string deviceId)
			{
				_testDevices.Add(deviceId);
				return this;
			}

			public AdRequest Build() => new AdRequest(_testDevices);
		}
	}

	/// <summary>
	/// This stub raises none of the plugin's ad events, such as OnAdLoaded or OnAdClosed.
	/// </summary>
	public sealed class InterstitialAd
	{
		readonly string _adUnitId;
		AdRequest _request;

		public InterstitialAd(string adUnitId) { _adUnitId = adUnitId; }

		public void LoadAd(AdRequest request) { _request = request; }

		public bool IsLoaded() => _request != null;

		public void Show()
		{
			Debug.Log("An interstitial ad (" + _adUnitId + ", " + _request + ") would show now.");
			_request = null;
		}

		public void Destroy() { _request = null; }
	}
}
