/*
 * Stand-in for the phone's Java plug-in com.valbezo.pocketchange.PocketChangePlugin: a reward shop
 * that holds no reward and no purchase; rewarded tokens and events are kept in memory.
 */
using System.Collections.Generic;

namespace StubsAndroid
{
	/// <summary>
	/// One shared instance logs every call; both rewardTokens overloads add to RewardedTokens,
	/// onAppEventTriggered appends to Events, and the reward and purchase checks answer false or
	/// zero.
	/// </summary>
	[JavaClass("com.valbezo.pocketchange.PocketChangePlugin")]
	public class PocketChangePlugin
	{
		static readonly PocketChangePlugin s_instance = new PocketChangePlugin();

		readonly List<string> _events = new List<string>();

		public static PocketChangePlugin instance()
		{
			return s_instance;
		}

		public int RewardedTokens { get; private set; }

		public List<string> Events
		{
			get { return _events; }
		}

		public void openShop()
		{
			PluginLog.Call("PocketChange", "openShop");
		}

		public bool hasReward()
		{
			PluginLog.Call("PocketChange", "hasReward");
			return false;
		}

		public void displayReward()
		{
			PluginLog.Call("PocketChange", "displayReward");
		}

		public void rewardTokens(int amount)
		{
			PluginLog.Call("PocketChange", "rewardTokens", amount);
			RewardedTokens += amount;
		}

		public void rewardTokens(string rewardId, int amount)
		{
			PluginLog.Call("PocketChange", "rewardTokens", rewardId, amount);
			RewardedTokens += amount;
		}

		public void onAppEventTriggered(string eventName)
		{
			PluginLog.Call("PocketChange", "onAppEventTriggered", eventName);
			_events.Add(eventName);
		}

		public bool hasPurchasedProduct(string sku)
		{
			PluginLog.Call("PocketChange", "hasPurchasedProduct", sku);
			return false;
		}

		public int getQuantityPurchasedForProduct(string sku)
		{
			PluginLog.Call("PocketChange", "getQuantityPurchasedForProduct", sku);
			return 0;
		}

		public void acknowledgeProductTransactions(string[] transactionIds)
		{
			PluginLog.Call("PocketChange", "acknowledgeProductTransactions", string.Join(", ", transactionIds));
		}
	}
}
