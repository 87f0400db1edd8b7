/*
 * Stand-in helper of the phone's Java ad plug-ins (interstitials, rewarded videos, offer walls): the
 * coins a finished video or offer wall earns (env GAME_AD_COINS, default 0), and the answers a
 * plug-in gives once its full-screen ad closes, one frame after the show, run by a coroutine of
 * the receiving GameObject.
 */
using System;
using System.Collections;
using UnityEngine;

namespace StubsAndroid
{
	public static class AdPlugin
	{
		/// <summary>Coins a finished video or offer wall earns: env GAME_AD_COINS, default 0.</summary>
		public static int EarnedCoins
		{
			get
			{
				int coins;
				return int.TryParse(Environment.GetEnvironmentVariable("GAME_AD_COINS"), out coins) ? coins : 0;
			}
		}

		/// <summary>UnitySendMessage on the next frame: the ad is on screen for one frame.</summary>
		public static void ReplyNextFrame(string gameObject, string method, string arg)
		{
			NextFrame(gameObject, () => Unity.SendMessage(gameObject, method, arg));
		}

		/// <summary>
		/// A full-screen offer wall leaves the game and comes back: after one frame, runs the action
		/// (crediting the coins), then the game is paused and resumed (OnApplicationPause true, false).
		/// </summary>
		public static void LeaveAndResumeNextFrame(string gameObject, Action onClosed)
		{
			NextFrame(gameObject, () =>
			{
				onClosed();
				EngineHost.SendApplicationPause(true);
				EngineHost.SendApplicationPause(false);
			});
		}

		/// <summary>Remaining coins of a "context/amount" text once amount is spent.</summary>
		public static int Spend(int coins, string contextAndAmount)
		{
			int amount;
			int slash = contextAndAmount == null ? -1 : contextAndAmount.LastIndexOf('/');
			if (slash < 0 || !int.TryParse(contextAndAmount.Substring(slash + 1), out amount))
			{
				Debug.LogWarning("[AdPlugin] spendCoins without an amount: " + contextAndAmount);
				return coins;
			}
			return Math.Max(0, coins - amount);
		}

		static void NextFrame(string gameObject, Action action)
		{
			GameObject target = GameObject.Find(gameObject);
			MonoBehaviour host = target == null ? null : target.GetComponent<MonoBehaviour>();
			if (host == null)
			{
				Debug.LogWarning("[AdPlugin] No GameObject " + gameObject + " to answer");
				return;
			}
			host.StartCoroutine(AfterOneFrame(action));
		}

		static IEnumerator AfterOneFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
