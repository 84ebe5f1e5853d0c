// Stand-in for the ad network's plug-in: no ad is ever ready here.
namespace GoogleMobileAds.Api
{
	public static class InterstitialAd
	{
		public static bool IsLoaded()
		{
			return false;
		}

		public static void Show() { }
	}
}
