using GoogleMobileAds.Api;

namespace Client
{
	public static class MobileAds
	{
		#region Ad IDs

		private const string _onDeathAndroidAdId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

		#endregion

		private static InterstitialAd _intAd;

		public static void ShowAd()
		{
			if(_intAd != null && _intAd.IsLoaded()) _intAd.Show();
		}

		public static void Initialize()
		{
			RequestInterstitial();
		}

		public static void Dispose()
		{
			if(_intAd != null)
			{
				_intAd.Destroy();
				_intAd = null;
			}   
		}

		private static void RequestInterstitial()
		{
			#if UNITY_ANDROID
			string adUnitId = _onDeathAndroidAdId;
			#else
			string adUnitId = "unexpected_platform";
			#endif
			
			// Initialize an InterstitialAd.
			InterstitialAd interstitial = new InterstitialAd(adUnitId);
			
			// Create an ad request with the test devices.
			AdRequest request = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID_1")
			                                           .AddTestDevice("TEST_DEVICE_ID_2")
			                                           .AddTestDevice("TEST_DEVICE_ID_3")
			                                           .Build();
			
			// Load the interstitial with the request.
			interstitial.LoadAd(request);
			
			_intAd = interstitial;
		}
	}
}
