using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>
/// The Facebook menu and the friends' help with episodes, on the sign-in stand-in's account
/// (GAME_FACEBOOK): the player Alice and her friends Bob and Carol.
/// </summary>
public class FacebookTests : MenuTest, IDisposable
{
	/// <summary>
	/// Friend ids used both in the account file and in the requests each test places.
	/// </summary>
	const string Bob = "100000000000201";
	const string Carol = "100000000000202";
	const string LikedPage = "100000000000001";

	public FacebookTests()
	{
		// A play screen of an earlier test, gone with its world, stays subscribed to the answers.
		typeof(HighLevelGameFlow).GetField("OnHelpFromFbReceived", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_FACEBOOK", null);
	}

	#region Helpers
	/// <summary>Writes the account file, with extra JSON members, and boots to the title.</summary>
	void Boot(string extra = "")
	{
		string path = Path.Combine(DataDir, "account.json");
		// Extra members go after the friends array, so Boot("\"refuseLogin\": true") gives {"id":
		// ..., "friends": [...], "refuseLogin": true}.
		File.WriteAllText(path, "{\"id\": \"100000000000101\", \"name\": \"Alice\", \"friends\": [{\"id\": \"" + Bob
			+ "\", \"name\": \"Bob\"}, {\"id\": \"" + Carol + "\", \"name\": \"Carol\"}]" + (extra.Length > 0 ? ", " + extra : "") + "}");
		// Set only after the file is written, since the boot reads the account.
		Environment.SetEnvironmentVariable("GAME_FACEBOOK", path);
		BootToTitle();
	}

	/// <summary>
	/// Takes triples of request id, sender id and data, so ("r1", Bob, "helpResponse1") makes one
	/// request from Bob. The count must be a multiple of three, or the last row throws.
	/// </summary>
	static string Requests(params string[] idFromData)
	{
		List<string> rows = new List<string>();
		for (int i = 0; i < idFromData.Length; i += 3)
			rows.Add("{\"id\": \"" + idFromData[i] + "\", \"from\": {\"id\": \"" + idFromData[i + 1] + "\", \"name\": \"F\"}, \"data\": \"" + idFromData[i + 2] + "\"}");
		return "\"appRequests\": [" + string.Join(", ", rows) + "]";
	}

	/// <summary>The requests still waiting for the player on the service (the SDK answers on the next frame).</summary>
	static int Waiting()
	{
		// Stays -1 if the answer does not arrive within the one frame run below.
		int count = -1;
		// Counts the entries of the "data" array in the reply's JSON.
		FB.API("me/apprequests", Facebook.HttpMethod.GET, r => count = ((List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(r.Text))["data"]).Count);
		Frames(1);
		return count;
	}

	/// <summary>Logs in, reads the requests and runs the frames that bring the SDK's answers.</summary>
	static void LoginAndCheckRequests()
	{
		// Login comes first so that the request check runs signed in; five frames deliver both
		// answers.
		FacebookSystem.Instance.Login();
		EpisodeUnlockAppRequests.Instance.CheckOtherPlayersHelpRequests();
		Frames(5);
	}

	/// <summary>The first episode's levels done (four pieces each), so episode 1 waits on its unlock.</summary>
	static void FinishFirstEpisode()
	{
		for (int i = 0; i < 6; ++i)
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + i + "NumberOfPiecesCollected", 4);
	}

	static int Owned(string item)
	{
		return Shop.Instance.GetGameItem(item).OwnedCount;
	}

	static string Text(string name)
	{
		return Find(name).GetComponent<UILabel>().text;
	}

	/// <summary>The play screen's entry with friends' requests pending: validate, answer, reward.</summary>
	static void ShowHelpValidation(List<string> ids)
	{
		// The validation's ok flag is not read. The callback always opens the response dialog, and
		// the friends it answered go to the sent popup as its single argument.
		FbValidateSendHelpArgs args = new FbValidateSendHelpArgs();
		args.IdsFb = ids;
		args.CallBack = ok => EpisodeUnlockAppRequests.Instance.OpenHelpResponseDialog(ids,
			friends => NotificationsManager.AskForPopup(GameScene.FbHelpSentPrefab, new object[] { friends }));
		NotificationsManager.AskForPopup(GameScene.FbValidateSendHelpPrefab, args);
	}
	#endregion

	#region Jobs
	[Fact]
	public void ConnectLogsInAndShowsThePlayerAndDisconnectAsksThenLogsOut()
	{
		Boot();
		Click("FacebookButton");
		// The connect button takes clicks only once the menu has enabled its collider, here within
		// 30 frames.
		Assert.True(RunUntil(() => Find("FbConnectButton").collider.enabled, 30));

		Click("FbConnectButton");

		Assert.True(FacebookSystem.Instance.IsLoggedIn);
		Assert.Equal("Alice", Text("FbPlayerName"));
		Assert.NotNull(Find("FbPlayerPicture").GetComponent<UITexture>().mainTexture);
		Assert.Equal("Disconnect", Text("FbConnectButtonLabel"));

		// For a signed-in player the button opens the disconnect question, and the session ends
		// only on Yes.
		Click("FbConnectButton");
		Assert.True(FacebookSystem.Instance.IsLoggedIn);
		Click("FbDisconnectPopupYesButton");

		Assert.False(FacebookSystem.Instance.IsLoggedIn);
		Assert.Equal("", Text("FbPlayerName"));
		Assert.Equal("Connect", Text("FbConnectButtonLabel"));
	}

	[Fact]
	public void ALikedPageGivesItsGiftOnce()
	{
		Boot("\"likes\": [\"" + LikedPage + "\"]");
		Click("FacebookButton");
		Assert.True(RunUntil(() => Find("FbConnectButton").collider.enabled, 30));

		Click("FbConnectButton");
		// The second login checks the likes again; the money asserted after it shows the gift was
		// not given a second time.
		FacebookSystem.Instance.Logout();
		FacebookSystem.Instance.Login();
		Frames(5);

		Assert.Equal(50, Owned(Shop.Instance.MoneyName));
		// After the gift, the liked page's gift marker is hidden while the other page's marker
		// stays shown.
		Assert.False(Find("ValbezoLikeGift").GetComponent<UISprite>().enabled);
		Assert.True(Find("GartaroLikeGift").GetComponent<UISprite>().enabled);
	}

	[Fact]
	public void AskingForHelpLogsInAndSendsTheEpisodesRequestToEveryFriend()
	{
		Boot();

		// Called while signed out: the request logs in first, and two frames bring the send.
		EpisodeUnlockAppRequests.Instance.MakeAnHelpRequest(1);
		Frames(2);

		Assert.True(FacebookSystem.Instance.IsLoggedIn);
		var sent = Assert.Single(FB.SentRequests);
		Assert.Equal("helpRequest1", (string)sent["data"]);
		Assert.Equal(new[] { Bob, Carol }, sent["to"].AsArray().Select(n => (string)n));
		Assert.Contains("helpRequest1", File.ReadAllText(Path.Combine(DataDir, "facebook_sent.json")));
	}

	[Fact]
	public void FriendsAnswersUnlockTheEpisodeAtItsThreshold()
	{
		// Two different friends answer for episode 1. The count-once test shows a single friend's
		// answer leaves it locked, so two answers reach the unlock. Level 6 is the one that waits
		// after FinishFirstEpisode.
		Boot(Requests("r1", Bob, "helpResponse1", "r2", Carol, "helpResponse1"));
		FinishFirstEpisode();
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_EPISODE_LOCKED, HighLevelGameFlow.IsLevelUnlocked(6));

		LoginAndCheckRequests();

		Assert.Equal(new[] { Bob, Carol }, HighLevelGameFlow.GetFbAnswerListForEpisode(1));
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
		// Answers that have been read are deleted from the service.
		Assert.Equal(0, Waiting());
	}

	[Fact]
	public void AnsweringFriendsRequestsSendsTheAnswersAndGivesOneRewardEach()
	{
		Boot(Requests("r1", Bob, "helpRequest2", "r2", Carol, "helpRequest2"));
		LoginAndCheckRequests();
		List<string> ids;
		Assert.True(EpisodeUnlockAppRequests.Instance.CheckHelpResponseDialog(out ids));
		string[] items = { "RefillOneLifeItem", "StarterX2Item", "StarterSpeedItem" };
		HighLevelGameFlow.GetCurrentLivesInfo();
		int before = items.Sum(Owned);

		ShowHelpValidation(ids);
		Click("FbValidateSendHelpOkButton");

		var sent = Assert.Single(FB.SentRequests);
		Assert.Equal("helpResponse2", (string)sent["data"]);
		Assert.Equal(new[] { Bob, Carol }, sent["to"].AsArray().Select(n => (string)n));
		Assert.True(HighLevelGameFlow.HasAlreasyFbHelpSentForEpisode(2, Bob) && HighLevelGameFlow.HasAlreasyFbHelpSentForEpisode(2, Carol));
		Assert.Equal(0, Waiting());
		Assert.IsType<FbHelpSentPopup>(NotificationsManager.CurrentPopup);
		// Two friends were answered, so two items were added in all across the three reward kinds.
		Assert.Equal(before + 2, items.Sum(Owned));
	}

	[Fact]
	public void TheHelpPopupShowsTheFriendsPicturesAndNames()
	{
		Boot();
		FacebookSystem.Instance.Login();

		// Seven ids, two of them real friends and five unknown. The first two slots show Bob and
		// Carol, and the label reads "+ 2".
		ShowHelpValidation(new List<string> { Bob, Carol, "3", "4", "5", "6", "7" });
		Frames(1);

		Assert.Equal("Bob", Text("FbName0"));
		Assert.Equal("Carol", Text("FbName1"));
		Assert.NotNull(Find("FbPicture1").GetComponent<UITexture>().mainTexture);
		Assert.Equal("+ 2", Text("MoreFriendsLabel"));
	}
	#endregion

	#region Rules
	[Fact]
	public void AFriendsAnswersCountOnce()
	{
		// Bob's two answers for the same episode count as one, so the episode stays locked.
		Boot(Requests("r1", Bob, "helpResponse1", "r2", Bob, "helpResponse1"));
		FinishFirstEpisode();

		LoginAndCheckRequests();

		Assert.Equal(1, HighLevelGameFlow.GetFbAnswerCountForEpisode(1));
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_EPISODE_LOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
	}

	[Fact]
	public void AFriendsRepeatedHelpRequestIsDeletedAndAnsweredOnce()
	{
		// Bob asks twice, but the ids list him once. One of his two requests is deleted, which
		// leaves two waiting.
		Boot(Requests("r1", Bob, "helpRequest3", "r2", Bob, "helpRequest3", "r3", Carol, "helpRequest3"));

		LoginAndCheckRequests();

		List<string> ids;
		Assert.True(EpisodeUnlockAppRequests.Instance.CheckHelpResponseDialog(out ids));
		Assert.Equal(new[] { Bob, Carol }, ids);
		Assert.Equal(2, Waiting());
	}

	/// <summary>
	/// Seven friends give seven items across hearts and the two starters. Hearts stop at the lives
	/// maximum: 5 lives allow none, 4 allow one and 0 allow up to five.
	/// </summary>
	[Theory]
	[InlineData(5, 0)]
	[InlineData(4, 1)]
	[InlineData(0, 5)]
	public void RewardsGiveOneItemPerFriendAndNoLifeBeyondTheMaximum(int lives, int freeLives)
	{
		int others = LoggedInWithLives(lives, lives);

		NotificationsManager.AskForPopup(GameScene.FbHelpSentPrefab, new object[] { new List<string> { "1", "2", "3", "4", "5", "6", "7" } });

		int hearts = Owned("RefillOneLifeItem") - lives;
		Assert.InRange(hearts, 0, freeLives);
		// The starter counts from before the popup are subtracted, leaving only this reward's
		// items.
		Assert.Equal(7, hearts + Owned("StarterX2Item") + Owned("StarterSpeedItem") - others);
		Assert.IsType<FbHelpSentPopup>(NotificationsManager.CurrentPopup);
	}

	[Fact]
	public void AnotherRewardLeavesHeartsInTheDraw()
	{
		// With four lives and seed 2, the first drawn reward is not a heart, yet RefillOneLifeItem
		// reaches 5. So a heart is still drawn after another reward.
		LoggedInWithLives(4, 2);

		NotificationsManager.AskForPopup(GameScene.FbHelpSentPrefab, new object[] { new List<string> { "1", "2", "3", "4", "5" } });

		Assert.NotEqual("Life", Find("RewardSprite0").GetComponent<UISprite>().spriteName);
		Assert.Equal(5, Owned("RefillOneLifeItem"));
	}

	/// <summary>Boots logged in with the lives given and the draws seeded; returns the starter items owned.</summary>
	int LoggedInWithLives(int lives, int seed)
	{
		Boot();
		FacebookSystem.Instance.Login();
		HighLevelGameFlow.GetCurrentLivesInfo();
		Shop.Instance.GetGameItem("RefillOneLifeItem").SetOwnedCount(lives);
		// Seeded after boot and login, just before the popup draws, so each case draws the same
		// sequence.
		UnityEngine.Random.seed = seed;
		return Owned("StarterX2Item") + Owned("StarterSpeedItem");
	}

	[Fact]
	public void ARefusedLoginSendsNoHelpRequest()
	{
		Boot("\"refuseLogin\": true");
		List<bool> logins = new List<bool>();
		// Collects each login result; a refused login reports false once.
		FacebookSystem.Instance.loginCompletedEvent += logins.Add;

		EpisodeUnlockAppRequests.Instance.MakeAnHelpRequest(1);

		Assert.Equal(new[] { false }, logins);
		Assert.False(FacebookSystem.Instance.IsLoggedIn);
		// No request goes out without a session.
		Assert.Empty(FB.SentRequests);
	}

	[Fact]
	public void ARefusedPermissionIsAskedAgainAndLikesStayUnknown()
	{
		// The account grants public_profile only, so the likes cannot be read.
		Boot("\"permissions\": [\"public_profile\"], \"likes\": [\"" + LikedPage + "\"]");
		FacebookSystem.Instance.Login();
		FacebookLikes likes = FacebookSystem.Instance.LikesHelper;
		Assert.False(likes.IsLiked(LikedPage));
		List<bool> answers = new List<bool>();

		likes.RequestLikes(answers.Add, LikedPage);
		likes.RequestLikes(answers.Add, LikedPage);

		// Each request asks for the permission again and answers false both times, and the page
		// stays unknown rather than liked.
		Assert.Equal(new[] { false, false }, answers);
		Assert.False(likes.IsLiked(LikedPage));
	}

	[Fact]
	public void ACancelledAnswerLeavesTheFriendsUnhelpedAndTheirRequestsWaiting()
	{
		Boot("\"cancelAppRequests\": true, " + Requests("r1", Bob, "helpRequest1"));
		LoginAndCheckRequests();
		List<string> ids;
		EpisodeUnlockAppRequests.Instance.CheckHelpResponseDialog(out ids);
		List<string> answered = null;

		EpisodeUnlockAppRequests.Instance.OpenHelpResponseDialog(ids, friends => answered = friends);
		Frames(1);

		Assert.Empty(answered);
		Assert.False(HighLevelGameFlow.HasAlreasyFbHelpSentForEpisode(1, Bob));
		Assert.Equal(1, Waiting());
		// The request is still waiting, so the answer dialog is offered again.
		Assert.True(EpisodeUnlockAppRequests.Instance.CheckHelpResponseDialog(out ids));
	}

	[Fact]
	public void AFailedRequestDialogAnswersFailureWithAnEmptyList()
	{
		Boot();
		bool? success = null;
		List<string> ids = null;

		// With null recipients and filters the dialog fails at once, without frames, and the
		// callback still gets an empty list rather than null.
		FacebookSystem.Instance.AppRequestHelper.ShowAppRequestDialog("m", null, FacebookAppRequest.FacebookAppRequestFilter.all, null, null, "helpRequest1", "t", (ok, users) => { success = ok; ids = users; });

		Assert.False(success);
		Assert.Empty(ids);
	}
	#endregion
}
