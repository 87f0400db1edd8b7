using UnityEngine;
using Valbezo;
using System;

/// <summary>
/// Receives the billing plug-in's answers: the Java side sends them by name to the GameObject the
/// store driver creates, so the method names must stay unchanged. The driver sets the callbacks;
/// one purchase is pending at a time.
/// </summary>
public class ValbezoShopAndroidManager : MonoBehaviour
{
	public Action<string, Shop.EPurchaseResult> onPurchaseResult;
	public Action<string> onItemRestored;
	public Action onRestoreFinished;

	/// <summary>
	/// "productId|RESULT", RESULT a Shop.EPurchaseResult name; an unknown result counts as FAILED.
	/// </summary>
	public void OnPurchaseResult(string message)
	{
		ValbezoDebug.Log("[ValbezoShopAndroidManager] OnPurchaseResult " + message);

		int separator = message.LastIndexOf('|');
		string productId = separator >= 0 ? message.Substring(0, separator) : message;
		Shop.EPurchaseResult result;
		if (separator < 0 || !Valbezo.Enum<Shop.EPurchaseResult>.TryParse(message.Substring(separator + 1), out result))
		{
			result = Shop.EPurchaseResult.FAILED;
		}

		Action<string, Shop.EPurchaseResult> callback = onPurchaseResult;
		onPurchaseResult = null;
		if (callback != null)
		{
			callback(productId, result);
		}
		else
		{
			ValbezoDebug.LogError("[ValbezoShopAndroidManager] Purchase result for " + productId + " but no purchase pending!");
		}
	}

	public void OnItemRestored(string productId)
	{
		ValbezoDebug.Log("[ValbezoShopAndroidManager] OnItemRestored " + productId);

		if (onItemRestored != null)
		{
			onItemRestored(productId);
		}
	}

	public void OnRestoreFinished(string unused)
	{
		ValbezoDebug.Log("[ValbezoShopAndroidManager] OnRestoreFinished");

		if (onRestoreFinished != null)
		{
			onRestoreFinished();
		}
	}

	/// <summary>
	/// Finds the manager object or creates it (persistent, named after this type).
	/// </summary>
	public static ValbezoShopAndroidManager GetOrCreate()
	{
		GameObject managerObject = GameObject.Find(typeof(ValbezoShopAndroidManager).Name);
		if (managerObject == null)
		{
			managerObject = new GameObject(typeof(ValbezoShopAndroidManager).Name);
			UnityEngine.Object.DontDestroyOnLoad(managerObject);
		}

		ValbezoShopAndroidManager manager = managerObject.GetComponent<ValbezoShopAndroidManager>();
		if (manager == null)
		{
			manager = managerObject.AddComponent<ValbezoShopAndroidManager>();
		}
		return manager;
	}
}
