/*
 * The Facebook part of the scene: the Facebook menu (HUDFacebookStage: connect, the two liked
 * pages and their one-time gift), the scene singleton EpisodeUnlockAppRequests, and the popups of
 * the friends' help (FbValidateSendHelpPopup, FbHelpSentPopup) with their friend slots
 * (PopupWithFbPicts: picture, placeholder, name). The play screen takes FbValidateSendHelpPrefab and
 * FbHelpSentPrefab, and builds the slots of EpisodePopup and CongratulationsPopup with FbFriendSlots.
 *
 * DebugConsoleSocial (host only) joins the debug console once it exists and gives the scripts
 * FbAskForHelp E (the episode popup's request) and FbEpisode E (the answers counted).
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;

public static partial class GameScene
{
	public const string FacebookStageName = "FacebookMenu";
	public static HUDFacebookStage FacebookStage;
	public static EpisodeUnlockAppRequests EpisodeRequests;
	public static FbValidateSendHelpPopup FbValidateSendHelpPrefab;
	public static FbHelpSentPopup FbHelpSentPrefab;

	/// <summary>The one-time gift of each liked page, in the shop's money.</summary>
	const int FacebookLikeGift = 50;

	#region Social
	static partial void BuildSocial()
	{
		EpisodeRequests = Active<EpisodeUnlockAppRequests>("EpisodeUnlockAppRequests");
		Active<DebugConsoleSocial>("DebugConsoleSocial");

		// Asks to answer the friends' help requests: OK sends the answers, Not discards them.
		FbValidateSendHelpPrefab = PopupTemplate<FbValidateSendHelpPopup>("FbValidateSendHelpPopup");
		Transform validate = FbValidateSendHelpPrefab.transform;
		Scene.Set(FbValidateSendHelpPrefab, "_FriendsContainer", FbFriendSlots(FbValidateSendHelpPrefab, 5, 50f));
		Scene.Set(FbValidateSendHelpPrefab, "_moreFriendsLabel", Widget<UILabel>("MoreFriendsLabel", validate, 550f, 50f));
		MessageButton("FbValidateSendHelpOkButton", validate, -150f, -200f, "Popup_Yes", validate.gameObject, "OnConfirmOk").AddComponent<DefaultNavigationButton>();
		MessageButton("FbValidateSendHelpNotButton", validate, 150f, -200f, "Popup_No", validate.gameObject, "OnConfirmNot");

		// One reward per helped friend, shown in the friend's slot.
		FbHelpSentPrefab = PopupTemplate<FbHelpSentPopup>("FbHelpSentPopup");
		Transform sent = FbHelpSentPrefab.transform;
		GameObject[] containers = FbFriendSlots(FbHelpSentPrefab, 5, 50f);
		UISprite[] rewards = new UISprite[containers.Length];
		for (int i = 0; i < containers.Length; ++i)
			rewards[i] = Widget<UISprite>("RewardSprite" + i, containers[i].transform, 0f, -120f);
		Scene.Set(FbHelpSentPrefab, "_containerFriends", containers);
		Scene.Set(FbHelpSentPrefab, "_rewardsSprite", rewards);
		MessageButton("FbHelpSentCloseButton", sent, 0f, -250f, "Popup_Ok", sent.gameObject, "OnBackActionCalled").AddComponent<DefaultNavigationButton>();
	}

	/// <summary>
	/// The friend slots of a PopupWithFbPicts (EpisodePopup, CongratulationsPopup, the help popups):
	/// count containers in a row at height y, each with its picture, placeholder and name label.
	/// </summary>
	public static GameObject[] FbFriendSlots(PopupWithFbPicts popup, int count, float y)
	{
		GameObject[] containers = new GameObject[count];
		UITexture[] pictures = new UITexture[count];
		UISprite[] placeholders = new UISprite[count];
		UILabel[] names = new UILabel[count];
		for (int i = 0; i < count; ++i)
		{
			containers[i] = Scene.Object("FbFriend" + i, popup.transform);
			containers[i].transform.localPosition = new Vector3((i - (count - 1) / 2f) * 200f, y, 0f);
			pictures[i] = Widget<UITexture>("FbPicture" + i, containers[i].transform, 0f, 0f);
			placeholders[i] = Widget<UISprite>("FbPlaceHolder" + i, containers[i].transform, 0f, 0f);
			names[i] = Widget<UILabel>("FbName" + i, containers[i].transform, 0f, -60f);
			containers[i].SetActive(true);
		}
		Scene.Set(popup, "_FbPicts", pictures);
		Scene.Set(popup, "_FbPlaceHolder", placeholders);
		Scene.Set(popup, "_FbLabelNames", names);
		return containers;
	}
	#endregion

	#region Facebook menu
	static partial void BuildFacebook(List<object> menus)
	{
		FacebookStage = Scene.Make<HUDFacebookStage>(FacebookStageName, UiRoot);
		GameObject stage = FacebookStage.gameObject;
		stage.AddComponent<UIPanel>();

		Scene.Set(FacebookStage, "_FbName", Widget<UILabel>("FbPlayerName", stage.transform, 0f, 300f));
		Scene.Set(FacebookStage, "_FbTexture", Widget<UITexture>("FbPlayerPicture", stage.transform, -300f, 300f));
		GameObject connect = MessageButton("FbConnectButton", stage.transform, 0f, 150f, "Facebook_Connect", stage, "OnConnectClick");
		connect.AddComponent<DefaultNavigationButton>();
		Scene.Set(FacebookStage, "_connectButton", connect.GetComponent<UIButton>());
		Scene.Set(FacebookStage, "_popupYesNoPrefab", YesNoPopupTemplate("FbDisconnectPopup"));

		// The liked pages move up into the connect button's place when Facebook is off.
		GameObject pages = Scene.Object("FbPages", stage.transform);
		GameObject gartaro = MessageButton("GartaroLikeButton", pages.transform, -200f, 0f, null, stage, "OnGARTAROLikeClick");
		GameObject valbezo = MessageButton("ValbezoLikeButton", pages.transform, 200f, 0f, null, stage, "OnValbezoLikeClick");
		SocialMenuButtons socialButtons = pages.AddComponent<SocialMenuButtons>();
		Scene.Set(socialButtons, "_gartaroButton", gartaro);
		Scene.Set(socialButtons, "_valbezoButton", valbezo);
		Scene.Set(FacebookStage, "_GARTAROLikeGift", Widget<UISprite>("GartaroLikeGift", gartaro.transform, 0f, -80f));
		Scene.Set(FacebookStage, "_GARTAROLikeGiftAmount", FacebookGiftLabel("GartaroLikeGiftAmount", gartaro.transform));
		Scene.Set(FacebookStage, "_ValbezoGift", Widget<UISprite>("ValbezoLikeGift", valbezo.transform, 0f, -80f));
		Scene.Set(FacebookStage, "_ValbezoLikeGiftAmount", FacebookGiftLabel("ValbezoLikeGiftAmount", valbezo.transform));
		pages.SetActive(true);
		Scene.Set(FacebookStage, "_shopGiftName", "Pearls");
		Scene.Set(FacebookStage, "_shopGiftAmount", FacebookLikeGift);

		BackButton("FacebookBackButton", FacebookStage);

		menus.Add(FacebookStageName);
		menus.Add(FacebookStage);
	}

	static UILabel FacebookGiftLabel(string name, Transform parent)
	{
		UILabel label = Widget<UILabel>(name, parent, 0f, -80f);
		label.text = "+" + FacebookLikeGift;
		return label;
	}
	#endregion
}

/// <summary>
/// Host debug console module: the episode popup's help request and the answers counted, for
/// scripts. It moves under the debug console once the console exists.
/// </summary>
public class DebugConsoleSocial : HostConsoleModule
{
	public override string NameAsCategory { get { return "Social"; } }

	/// <summary>FbAskForHelp E: the Facebook button of the episode popup.</summary>
	public void FbAskForHelp(object[] args)
	{
		EpisodeUnlockAppRequests.Instance.MakeAnHelpRequest(System.Convert.ToInt32(args[0]));
	}

	/// <summary>FbEpisode E: the friends' answers counted for episode E and its lock state.</summary>
	public void FbEpisode(object[] args)
	{
		int episode = System.Convert.ToInt32(args[0]);
		List<string> answers = HighLevelGameFlow.GetFbAnswerListForEpisode(episode);
		ValbezoDebug.Log("[DebugConsoleSocial] Episode " + episode + ": " + answers.Count + "/" + HighLevelGameFlow.episodesUnlockInfos[episode].numberOfFacebookResponses
			+ " answers (" + string.Join(",", answers.ToArray()) + "), first level " + HighLevelGameFlow.IsLevelUnlocked(HighLevelGameFlow.GetFirstLevelIndex(episode)));
	}
}
