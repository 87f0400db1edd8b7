/*
 * Stand-in for the Windows Store ad plug-in (ValbezoWinRT.MicrosoftAds): the banner calls only log.
 */
using UnityEngine;

namespace ValbezoWinRT
{
	public class MicrosoftAds
	{
		public void ShowBanner(string location)
		{
			Debug.Log("[MicrosoftAds] ShowBanner " + location);
		}

		public void HideBanner()
		{
			Debug.Log("[MicrosoftAds] HideBanner");
		}
	}
}
