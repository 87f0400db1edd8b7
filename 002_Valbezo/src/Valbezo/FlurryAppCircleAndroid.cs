/*
 * Implements an offer provider that drives a native Java plugin for showing and caching offers. It
 * also sends JSON-RPC style POST requests to a remote service to create a player profile, fetch
 * pending rewards and acknowledge claimed ones. The constructor fetches the plugin singleton and
 * creates a persistent manager object; that object runs the request coroutines and gets this
 * instance as its static driver. Initialize must run first: it loads the stored id and token or
 * requests a new profile, and until one of those succeeds every other call fails fast. The
 * isAlreadyChecking flag is shared by CheckOfferwallCoins, the response coroutine, the reward
 * handler and SpendCoins, so a second reward check is refused while one is pending.
 */
using System;
using System.Text;
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;

namespace Valbezo
{
	public class FlurryAppCircleAndroid : IAdsOfferProvider
	{
		private AndroidJavaObject 		_javaInstance;
		private GameObject              _gameObject;
		private static string 			_gameObjectName = "ValbezoFlurryAppCircleAndroidManager";
		/// <summary>
		/// Holds the "0" default only until Initialize overwrites it through the stored-value out
		/// parameter.
		/// </summary>
		public string           		_flurryUserID = "0";
		public string           		_flurryUserToken = "0";
		private string 				    _url = "https://offers-service.example/service/json/" ;
		private bool                    isInitializedSuccessfully = false;
		private bool                    isAlreadyChecking = false;
		/// <summary>
		/// One-shot listener handed from CheckOfferwallCoins to RewardTreatment; it is set to null
		/// right after its single call.
		/// </summary>
		private static Action<OfferData> _currentOfferwallCoinsReceived  = null;

		public FlurryAppCircleAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.flurry.FlurryPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}
			
			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoFlurryAppCircleAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);
			// The manager's static field points back here, so only the most recently constructed
			// provider is reachable through it.
			ValbezoFlurryAppCircleAndroidManager._driver = this;
		}

		/// <summary>
		/// GetRequest invokes this with the response's "result" object, and only when that object
		/// reports success, no error and carries "data".
		/// </summary>
		private delegate void 			BackTreatment(Dictionary<string,object> result);

		public void Initialize()
		{
			if (_javaInstance != null)
			{
				// LegalTermsSystem must already have its age status set, or this read logs an
				// error and passes false.
				_javaInstance.Call("initialize",LegalTermsSystem.Instance.AgeCriteriaMet);
			}
			UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, "flurryUserID", out _flurryUserID);
			UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, "flurryUserToken", out _flurryUserToken);

			// A missing (first launch) or empty id or token means no usable profile, so a new one is
			// requested; isInitializedSuccessfully stays false until the reply arrives.
			if (string.IsNullOrEmpty(_flurryUserID) || string.IsNullOrEmpty(_flurryUserToken))
			{
				ValbezoDebug.Log("[Initialize] Need to create a profile on website");
				Dictionary<string,object> methodArgs = new Dictionary<string, object>();
				Dictionary<string,object> custom = new Dictionary<string, object>();
				custom["id"] = string.Empty;
				custom["token"] = string.Empty;
				custom["os"] = "ANDROID";
				// The id and token are sent empty because the profile does not exist yet;
				// NewProfileTreatment stores the returned pair and completes initialization.
				string sJsonString = GetJsonRequest("createProfile",methodArgs,custom);
				_gameObject.GetComponent<ValbezoFlurryAppCircleAndroidManager>().StartCoroutine(GetRequest(sJsonString, NewProfileTreatment));
			} else {
				ValbezoDebug.Log("[Initialize] ID: " + _flurryUserID);
				isInitializedSuccessfully = true;
				if (_javaInstance != null)
				{
					ValbezoDebug.Log("[Flurry] JNI call initializeCookies");
					_javaInstance.Call("initializeCookies",_flurryUserID);
				}
			}
		}

		public void ShowOfferwall(Action<bool> completionAction)
		{
			ValbezoDebug.LogWarning("Not implemented, will showOffer");
			ShowOffer(completionAction);
		}

		public void CheckOfferwallCoins(Action<OfferData> completionAction)
		{
			// Refuses overlapping checks; the caller still gets an answer, with amount 0 and the
			// message "already checking".
			if (isAlreadyChecking) 
			{
				ValbezoDebug.LogWarning("[CheckOfferwallCoins] Another check is already in progress, aborting this one");
				if (completionAction != null)
					completionAction(new OfferData(0,"already checking",this,string.Empty));
				return;
			}

			if (isInitializedSuccessfully)
			{
				// Stored before the credential check, so the listener is kept even on the early
				// return below.
				_currentOfferwallCoinsReceived = completionAction;

				if (_flurryUserID.Length == 0 || _flurryUserToken.Length == 0)
				{
					ValbezoDebug.LogError("[CheckOfferwallCoins] Can't CheckOfferwallCoins since it's not yet initialized ");

					if (completionAction != null)
						completionAction(new OfferData(0,"not ready",this,"error"));
					return;
				}

				Dictionary<string,object> methodArgs = new Dictionary<string, object>();
				Dictionary<string,object> custom = new Dictionary<string, object>();
				custom["id"] = _flurryUserID;
				custom["token"] = _flurryUserToken;
				custom["os"] = "ANDROID";
				string sJsonString = GetJsonRequest("getMyRewards",methodArgs,custom);

				_gameObject.GetComponent<ValbezoFlurryAppCircleAndroidManager>().StartCoroutine(GetRequest(sJsonString, RewardTreatment));
				// The flag is set only when someone listens. GetRequest clears it when the reply
				// arrives, and RewardTreatment sets it again when a non-zero reward is handed out.
				// That keeps further checks blocked until SpendCoins acknowledges the reward.
				if (completionAction != null)
					isAlreadyChecking = true;
			} else {
				ValbezoDebug.LogError("[SpendCoins] Can't CheckOfferwallCoins since it's not yet initialized ");
				if (completionAction != null)
					completionAction(new OfferData(0,"not initialized",this,string.Empty));
			}
		}

		public void ShowOffer(Action<bool> completionAction)
		{
			if (isInitializedSuccessfully) 
			{
				// On this path the callback is only stored, not invoked; both failure paths below
				// answer false at once.
				ValbezoFlurryAppCircleAndroidManager._callbackShowOffer = completionAction;

				if(_javaInstance != null)
				{
					ValbezoDebug.Log("[Flurry] JNI call showOffer");
					_javaInstance.Call("showOffer",string.Empty);
				}
				else
				{
					ValbezoDebug.LogWarning("[Flurry][ShowOffer] JavaInstance is null");
					if(completionAction != null)
						completionAction(false);
				}
			} 
			else 
			{
				ValbezoDebug.LogWarning("[Flurry][ShowOffer] Flurry was not initialized, aborting");
				if (completionAction != null)
					completionAction(false);
			}
		}
		
		/// <summary>
		/// Returns false unless initialization has finished and the plugin instance exists;
		/// otherwise the plugin's own answer is returned.
		/// </summary>
		public bool IsOfferAvailable()
		{
			if (isInitializedSuccessfully) 
			{
				if(_javaInstance != null)
				{
					ValbezoDebug.Log("[Flurry] JNI call isOfferAvailable");
					return _javaInstance.Call<bool>("isOfferAvailable");
				}
				else
				{
					ValbezoDebug.LogWarning("[Flurry][IsOfferAvailable] JavaInstance is null");
				}
			} 
			else 
			{
				ValbezoDebug.LogWarning("[Flurry][IsOfferAvailable] Flurry was not initialized, aborting");
			}
			
			return false;
		}
		
		public void CacheOffer(Action<bool> completionAction)
		{
			if (isInitializedSuccessfully) 
			{
				ValbezoFlurryAppCircleAndroidManager._callbackCacheOffer = completionAction;

				if(_javaInstance != null)
				{
					ValbezoDebug.Log("[Flurry] JNI call cacheOffer");
					_javaInstance.Call("cacheOffer");
				}
				else
				{
					ValbezoDebug.LogWarning("[Flurry][CacheOffer] JavaInstance is null");
					if(completionAction != null)
						completionAction(false);
				}
			}
			else 
			{
				ValbezoDebug.LogWarning("[Flurry][CacheOffer] Flurry was not initialized, aborting");
				if(completionAction != null)
					completionAction(false);
			}
		}

		public ERewardedAdsType GetFeatures()
		{
			return ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO;
		}

		/// <summary>
		/// Acknowledges a claimed reward. The context must be the reward id that RewardTreatment
		/// put in OfferData, and it is sent as params.id of an "ackReward" call. WaitForACKResponse
		/// handles the reply.
		/// </summary>
		public void SpendCoins( string context, int amount)
		{
		
			// A call without a pending check only logs a warning; the acknowledgement is still
			// sent.
			if (!isAlreadyChecking)
				ValbezoDebug.LogWarning("[SpendCoins] isAlreadyChecking is false and we are spendingCoins!!!");


			if (isInitializedSuccessfully) 
			{
				Dictionary<string,object> custom = new Dictionary<string, object>();
				custom["id"] = _flurryUserID;
				custom["token"] = _flurryUserToken;
				custom["os"] = "ANDROID";
				Dictionary<string,object> methodArgs = new Dictionary<string, object>();
				methodArgs["id"] = context;
				string sJsonString = GetJsonRequest("ackReward",methodArgs,custom);

				_gameObject.GetComponent<ValbezoFlurryAppCircleAndroidManager>().StartCoroutine(GetRequest(sJsonString, WaitForACKResponse));
			} 
			else 
			{
				ValbezoDebug.LogError("[SpendCoins] Can't SpendCoins since it's not yet initialized ");
			}
			// Cleared unconditionally, even when nothing was sent, so a new check may start right
			// away.
			isAlreadyChecking = false;
		}

		/// <summary>
		/// Wraps a call as one JSON object with "jsonrpc" 2.0, the method name, "params", "custom"
		/// (the caller's id, token and os) and "id" 1. For getMyRewards, params is an empty object
		/// and custom carries the stored id and token.
		/// </summary>
		private string GetJsonRequest(string method, Dictionary<string,object>params_, Dictionary<string,object> custom)
		{
			Dictionary<string,object> jsonRequest = new Dictionary<string, object>();
			jsonRequest["jsonrpc"] = 2.0;
			jsonRequest["method"] = method;
			jsonRequest["params"] = params_;
			jsonRequest["custom"] = custom;
			jsonRequest["id"] = 1;
			jsonRequest["jsonrpc"] = 2.0;

			return Json.Serialize(jsonRequest);
		}

		/// <summary>
		/// Coroutine run on the manager object: it posts the JSON, waits for the reply and hands
		/// the parsed "result" to backTreatment only when it passes every check below.
		/// </summary>
		private IEnumerator GetRequest(string jsonString, BackTreatment backTreatment)
		{
			ValbezoDebug.Log("[FlurryAppCircle] GetRequest will request url: " + _url);
	
			//Create new UTF8 encoding
			UTF8Encoding encoding = new UTF8Encoding();
			
			Hashtable postHeader = new Hashtable();
			postHeader.Add("Content-Type", "text/json");
			postHeader.Add("Content-Length", jsonString.Length);

			WWW www = new WWW(_url,encoding.GetBytes(jsonString),postHeader);
			yield return www;
			
			string json = www.text;
			www.Dispose();
			// Cleared after every reply, whatever its content; RewardTreatment may set it again.
			isAlreadyChecking = false;

			if (json != null && json.Length > 0 ) 
			{
				ValbezoDebug.Log("[FlurryAppCircle] GetRequest completed. Json returned, length: " + json.Length);
				Dictionary<string,object> oDict = (Dictionary<string,object>)Json.Deserialize(json);
				// Without a "result" the coroutine stops silently, so any stored listener receives
				// no call.
				if (oDict == null || !oDict.ContainsKey("result"))
					yield break;
				
				Dictionary<string,object> result = (Dictionary<string,object>)oDict["result"];
				
				// The reply must carry a boolean "success" and an "error" key; a missing key makes
				// the lookup throw.
				if (result != null && (bool)result["success"] == true && result["error"] == null) 
				{
					// A successful reply without "data" also ends here without calling
					// backTreatment.
					if (result.ContainsKey("data") == false)
					   yield break;

					if (backTreatment != null)
						backTreatment(result);
				} 
				else 
				{
					if (result == null)
						ValbezoDebug.LogWarning("[HandleReward] Problem with reward): result is null");
					else
						ValbezoDebug.LogWarning("[HandleReward] Problem with reward): success=" + result["success"] + " and error=" + result["error"]);
				}
			} 
			else 
			{
				ValbezoDebug.LogError("[FlurryAppCircle] GetRequest completed but returned json is null/empty");
			}
		}
		
		/// <summary>
		/// Hands the listener at most one reward: an empty data list answers 0, otherwise the loop
		/// returns after the first entry that finds a listener.
		/// </summary>
		private void RewardTreatment(Dictionary<string,object> result)
		{
			IList jsonArray = (result["data"] as IList);
			
			if (jsonArray.Count == 0)
			{
				if (_currentOfferwallCoinsReceived != null)
				{
					_currentOfferwallCoinsReceived(new OfferData(0,string.Empty, this,string.Empty));
					_currentOfferwallCoinsReceived = null;
				}
			}
			else
			{
				foreach(object entry in jsonArray)
				{
					
					int rewardData = 0;
					// Each entry must be an object; one lacking "id" or "rewardData" is delivered
					// with amount 0 and an empty id.
					Dictionary<string,object> reward = (Dictionary<string,object>)entry;
					string id = string.Empty;
					if (reward.ContainsKey("rewardData") && reward.ContainsKey("id"))
					{
						id = (string)reward["id"];
						// rewardData arrives as a string: "25" parses to 25, and non-numeric text
						// leaves 0.
						int.TryParse((string)reward["rewardData"],out rewardData);
						ValbezoDebug.Log("[HandleReward] Count: " + rewardData + " id: " + id);
						
					}
					if (_currentOfferwallCoinsReceived != null)
					{
						// A non-zero reward sets the flag again, blocking new checks until
						// SpendCoins clears it.
						if (rewardData != 0)
						{
							isAlreadyChecking = true;
							ValbezoDebug.Log("Will wait for _currentOfferwallCoinsReceived response (should call Spendcoins function)");

						}
						_currentOfferwallCoinsReceived(new OfferData(rewardData,string.Empty, this, id));
						_currentOfferwallCoinsReceived = null;
						return;
						//No Else if because we wait for spendcoins response
					}
					else
					{
						// With no listener the flag is cleared and the loop moves on, logging once
						// per remaining entry.
						isAlreadyChecking = false;
						ValbezoDebug.LogError("OnOfferwallCoinsReceived: no listener");
					}
				}
			}
		}
		
		/// <summary>
		/// Completes initialization after a createProfile reply. It keeps the new id and token,
		/// passes the id to the plugin's cookie setup and persists both, so later launches take the
		/// stored-credentials path in Initialize.
		/// </summary>
		private void NewProfileTreatment(Dictionary<string,object> result)
		{
			Dictionary<string,object> data = (Dictionary<string,object>)result["data"];
			if (data == null)
				return;
			
			// A reply missing either key leaves the provider uninitialized, so offer calls keep
			// failing fast.
			if (data.ContainsKey("id") == false || data.ContainsKey("token") == false)
				return;
				
			_flurryUserID = (string)data["id"];
			_flurryUserToken = (string)data["token"];
			ValbezoDebug.Log("[NewProfileTreatment] ID: " + _flurryUserID);
			isInitializedSuccessfully = true;
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Flurry] JNI call initializeCookies");
				_javaInstance.Call("initializeCookies",_flurryUserID);
			}			
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, "flurryUserID",_flurryUserID);
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, "flurryUserToken",_flurryUserToken);
		}
			
		/// <summary>
		/// Handles the ackReward reply; it only clears the flag and logs, and never calls back into
		/// the game.
		/// </summary>
		private void WaitForACKResponse(Dictionary<string,object> result)
		{
			isAlreadyChecking = false;
			Dictionary<string,object> data = (Dictionary<string,object>)result["data"];
			if (data == null || data.ContainsKey("ackReward") == false)
			{
				ValbezoDebug.LogError("[WaitForACKResponse] Problem with the ACK response");
				return;
			}
				
			if (true.Equals(data["ackReward"]))
				ValbezoDebug.Log("[WaitForACKResponse] ACK successfully transmitted to the server");
			else
				ValbezoDebug.LogWarning("[WaitForACKResponse] ACK was not received by the server");
		}
	}
}
