using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valbezo;
using Xunit;

public class LoadingTests : MenuTest
{
	static string TipText()
	{
		return GameScene.Loading.GetComponentsInChildren<UILabel>(true).First(l => l.name == "TipsDescription").text;
	}

	/// <summary>The next tip, as the loading screen picks it when its period has passed.</summary>
	static string NextTip()
	{
		Frames((int)(3f / EngineHost.FixedStep) + 2);
		return TipText();
	}

	static string StoredShuffle()
	{
		string list;
		UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Global, "TipsShuffleList", out list);
		return list;
	}

	[Fact]
	public void BootShowsTheLoadingTipsThenTheTitle()
	{
		BootUntil("LoadingMenu");

		Assert.Equal("Swipe up to jump over obstacles.", TipText());
		Frames(1);
		// The feedback dots pulse one after the other.
		Assert.True(GameScene.Loading.GetComponentsInChildren<UISprite>().Where(s => s.name.StartsWith("LoadingDot")).Select(s => s.alpha).Distinct().Count() > 1);
		Assert.True(RunUntil(() => ActiveStage(GameScene.TitleStageName) != null, 300));
		Assert.False(GameScene.Loading.StageIsActive);
	}

	[Fact]
	public void UnseenTipsComeFirstInOrderThenEachUnlockedTipOncePerShuffle()
	{
		BootUntil("LoadingMenu");
		// Stays on the loading screen: no further boot step runs.
		GameScene.Systems.enabled = false;
		Assert.Equal("Swipe up to jump over obstacles.", TipText());
		Assert.Equal("Swipe down to dive under obstacles.", NextTip());

		// The lives tip waits for level 2 to be unlocked: the two others take turns, once each per pass.
		List<string> picks = Enumerable.Range(0, 4).Select(i => NextTip()).ToList();
		Assert.Equal(2, picks.Take(2).Distinct().Count());
		Assert.Equal(2, picks.Skip(2).Distinct().Count());
		Assert.DoesNotContain("You get a new life every 30 minutes.", picks);
		Assert.Equal("", StoredShuffle());
		NextTip();
		Assert.Single(StoredShuffle().Split(';'));
	}
}
