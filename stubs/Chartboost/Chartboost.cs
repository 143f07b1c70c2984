// Stand-in for Chartboost's SDK class: an interstitial has no fill (did-fail-to-load with NoAdFound) unless a test's own call to SetAdAvailable(true) makes one available; then it is displayed and closed at once.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		static bool adAvailable;

		public static event Action<CBLocation> didDisplayInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;

		public static bool ShouldPauseClickForConfirmation { get; private set; }
		public static readonly List<CBLocation> ShownInterstitials = new List<CBLocation>();

		// Test entry only: whether interstitials have fill; false by default.
		public static void SetAdAvailable(bool available)
		{
			adAvailable = available;
		}

		public static void setShouldPauseClickForConfirmation(bool shouldPause)
		{
			ShouldPauseClickForConfirmation = shouldPause;
		}

		public static void showInterstitial(CBLocation location)
		{
			if (!adAvailable)
			{
				if (didFailToLoadInterstitial != null)
					didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
				return;
			}
			ShownInterstitials.Add(location);
			if (didDisplayInterstitial != null)
				didDisplayInterstitial(location);
			if (didCloseInterstitial != null)
				didCloseInterstitial(location);
		}
	}
}
