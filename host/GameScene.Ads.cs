/*
 * The ads' part of the scene: the splash interstitial (SplashInterstitialLauncher, a component of
 * the title stage, the first menu entered: it shows one interstitial on that first entry only).
 * The ad providers make their own receiver objects (Valbezo*AndroidManager) when the boot's ads
 * step creates them; the banner follows the menus' concurrent stage, the rewarded ads the play
 * screen's lives and offer wall buttons and the continue offer.
 */
using UnityEngine;

public static partial class GameScene
{
	static partial void BuildAds()
	{
		if(Title != null)
			Scene.Object("SplashInterstitial", Title.transform).AddComponent<SplashInterstitialLauncher>().gameObject.SetActive(true);
	}
}
