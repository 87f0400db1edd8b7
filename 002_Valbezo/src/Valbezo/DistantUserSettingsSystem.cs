/*
 * Syncs the current player settings with a cloud copy through a provider that Initialize creates
 * only when the build flags and plugin check all pass. Initialize restores the saved conflict
 * flag, builds the rule-based resolver and starts a fetch. The fetch caches the cloud result and
 * treats it as a conflict unless the save carries this device's id. SaveOnServer stamps that id
 * before uploading and refuses to run while the flag is set. LoadFromCache merges the cached copy
 * with the current save, writes the result locally and, for driver-reported conflicts, resolves on
 * the cloud using the conflict token. Both the cache and the flag are shared by every method here.
 */
namespace Valbezo
{
	using System;
	using UnityEngine;

	// Distant save are save on a merge friendly place. Like Cloud save.
	public class DistantUserSettingsSystem : ISystem
	{
		/// <summary>
		/// Stays null unless Initialize finds all three checks true; every operation checks it and
		/// either reports FeatureUnavailable or does nothing.
		/// </summary>
		private IDistantUserSettingsProvider _cloudDriver;
		private IUserSettingsConflictResolver _resolverAuto;


		/// <summary>
		/// Set by a successful or conflicting fetch, by a conflicting upload or by the provider's
		/// external-change callback. Cleared by a non-conflicting upload and at the end of every
		/// LoadFromCache.
		/// </summary>
		private DistantUserSettingsResult _latestDistantSaveResult;
		private bool _isConflicting = false;
		public event Action OnExternalChangeDetected;

		public bool	IsConflicting
		{
			get
			{

				return _isConflicting;
			}

			// Writes to disk only when the value changes, and raises the event only on a
			// false-to-true change; setting true again just logs. Initialize sets the field
			// directly, so a restored flag raises no event.
			private set
			{
				// Always save to disk if the value changes
				if (value != _isConflicting)
				{
					PlayerPrefs.SetInt("DistantSaveIsConflicting", value ? 1 : 0);
					PlayerPrefs.Save(); // Saves immediately to disk
				}

				if( value == false )
				{
					_isConflicting = false;
				}
				else if (_isConflicting == false)
				{
					_isConflicting = true;

					// Notify: A new conflict has appeared		
					if (OnExternalChangeDetected != null)
					{
						OnExternalChangeDetected();
					}
				}
				else
				{
					ValbezoDebug.Log("[DistantUserSettingsSystem] Already in conflict.");
				}
			}
		}

		/// <summary>
		/// Reads PlayerPrefs on every access and creates and saves a GUID the first time, so the id
		/// stays the same across sessions on this device.
		/// </summary>
		public string DistantSaveGuid
		{
			get
			{
				string id = PlayerPrefs.GetString("DeviceDistantSaveId");
				
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString();
					ValbezoDebug.Log($"[DistantUserSettingsSystem] Generated device distant save id: {id}");
					
					PlayerPrefs.SetString("DeviceDistantSaveId", id);
					PlayerPrefs.Save(); // Saves immediately to disk
				}
				
				return id;
			}
		}
		public bool	IsEnable
		{
			get {
				
				return ( _cloudDriver != null );
			}
		}

		private static DistantUserSettingsSystem _instance;
		/// <summary>
		/// Created on first access; Initialize must still be called before any cloud operation does
		/// anything.
		/// </summary>
		public static DistantUserSettingsSystem Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new DistantUserSettingsSystem();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Called by the provider; it caches the result and flags a conflict without checking who
		/// owns the save.
		/// </summary>
		private void OnExternalChangeDetectedByDistantSaveProvider(DistantUserSettingsResult distantSaveResult)
		{
			_latestDistantSaveResult = distantSaveResult;
			ConflictDetected();
		}

		private void ConflictDetected()
		{
			IsConflicting = true;
		}

		/// <summary>
		/// When there is no driver, onCompleted is not called.
		/// </summary>
		public void CleanSave(Action<EUserSettingsResult> onCompleted)
		{
			if (_cloudDriver != null)
			{
				_cloudDriver.CleanSave(onCompleted);
			}
		}

		public void Initialize(Action callback)
		{
			// Initialize Google Play Drivers if required
			if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.distantusersettings.enabled") == true && 
				PlatformBridge.Instance.IsPluginEnabled("com.valbezo.googleplaygameservice") == true &&
				BuildConfigVariables.Instance.GetVariableAsBool("valbezo.googleplaygameservice.cloud.available") == true)
			{
				ValbezoDebug.Log("[DistantUserSettingsSystem] Google Cloud Save enabled");
				_cloudDriver = new DistantUserSettingsProviderGooglePlay();
			}

			// The flag is restored and the resolver is built before the driver is initialized and
			// the fetch is started.
			if( _cloudDriver != null )
			{
				// Recover local prefs
				_isConflicting = PlayerPrefs.GetInt("DistantSaveIsConflicting", 0) == 1;

				// Create default resolver
				_resolverAuto = UserSettingsResolverFromConfigFile.CreateFromResource("UserSettingsConflictsRules.json", true);

				_cloudDriver.Initialize(OnExternalChangeDetectedByDistantSaveProvider);

				// The result is ignored here; a Conflicting outcome still sets the flag through
				// RetrieveAndCacheFromServer's wrapper.
				RetrieveAndCacheFromServer(res => {

					return;
				});
			}
			else 
			{

				ValbezoDebug.Log("[DistantUserSettingsSystem] Distant save feature not enabled.");
			}

			// Called once the fetch has been started, whatever its outcome and whether or not a
			// driver exists.
			if( callback != null )
			{
				callback();
			}
		}

		public void SaveOnServer(Action<EUserSettingsResult> onComplete )
		{
			ValbezoDebug.Log($"[DistantUserSettingsSystem] SaveOnServer");

			// While flagged, the upload reports Conflicting without contacting the driver.
			if( IsConflicting == true)
			{
				ValbezoDebug.LogWarning($"[DistantUserSettingsSystem] SaveOnServer. Cannot save because conflict is not resolved.");

				if( onComplete != null )
				{
					onComplete( EUserSettingsResult.Conflicting );
				}

				return;
			}
			
			// Wrap onComplete to call OnConflict if final result is conflicting
			Action<EUserSettingsResult> onCompleteCheckForConflict = (res) => {

				ValbezoDebug.Log($"[DistantUserSettingsSystem] SaveOnServer completed with result: {res}");

				if( res == EUserSettingsResult.Conflicting )
				{
					ConflictDetected();
				}

				if( onComplete != null )
				{
					onComplete(res);
				}
				return;
			};

			if (_cloudDriver != null )
			{
				// Stamps this device's id so that a later fetch can tell its own upload apart from
				// another device's.
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Version, "DistantSaveId", DistantSaveGuid);

				_cloudDriver.SaveOnServer(UserSettingsSystem.CurrentSave, (cloudResult) =>
				{
					EUserSettingsResult result = cloudResult.result;

					// A conflicting result is kept so that LoadFromCache can use its distant copy
					// and token later.
					if( result == EUserSettingsResult.Conflicting)
					{
						_latestDistantSaveResult = cloudResult;
					}
					else { 

						_latestDistantSaveResult = null;
					}
					onCompleteCheckForConflict(result);
				});
			}
			else 
			{ 
				// No cloud driver
				// Not an error in this case.
				onCompleteCheckForConflict( EUserSettingsResult.FeatureUnavailable );
			}
		}

		public void LoadFromCacheAndAutoResolveConflicts(Action<EUserSettingsResult> onComplete)
		{
			LoadFromCache(onComplete, _resolverAuto);
		}

		/// <summary>
		/// Resolves whenever either the cached result or the flag shows a conflict. For example, a
		/// fetch of another device's save caches Success and sets the flag, so only a local merge
		/// runs. A cached Conflicting upload also resolves on the driver.
		/// </summary>
		public void LoadFromCache( Action<EUserSettingsResult> onComplete, IUserSettingsConflictResolver resolver)
		{
			// Wrap onComplete to clear the cached distant save after applying
			Action<EUserSettingsResult> onCompleteWrap = (res) =>
			{
				
				ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromCache completed with result: {res}");

				// Cleared on every outcome, so after a failed resolve a retry gets FileNotExist
				// until a new fetch or upload fills the cache.
				_latestDistantSaveResult = null;

				if( onComplete != null )
				{
					onComplete(res);
				}
				return;
			};

			if( _latestDistantSaveResult == null )
			{
				ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromCache. Nothing is cached.");
				
				onCompleteWrap(EUserSettingsResult.FileNotExist);
				return;
			}

			EUserSettingsResult cachedResult = _latestDistantSaveResult.result;					
			// A conflict can come from the cached result or from the flag, including a flag
			// restored from disk.
			bool conflict = cachedResult == EUserSettingsResult.Conflicting || IsConflicting == true;

			if ( conflict == true)
			{ 				
				ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromCache. A cached distant save has been found. With Conflicts.");

				// Apply and resolve conflict
				if( resolver != null && _latestDistantSaveResult.distantSave != null)
				{
					ResolveCloudConflict(onCompleteWrap, UserSettingsSystem.CurrentSave, _latestDistantSaveResult, resolver);

				}
				else
				{
					// Also reached when the cached result has no distant save.
					ValbezoDebug.LogError($"[DistantUserSettingsSystem] LoadFromCache. resolver cannot be null.");
					onCompleteWrap( EUserSettingsResult.Conflicting );
				}	
			}
			else 
			{
				// No conflict
				onCompleteWrap(cachedResult);
			}
		}

		public void RetrieveAndCacheFromServer( Action<EUserSettingsResult> onComplete)
		{
			Action<EUserSettingsResult> onCompleteCheckForConflict = (res) => {
				ValbezoDebug.Log($"[DistantUserSettingsSystem] RetrieveAndCacheFromServer completed with result: {res}");

				if( res == EUserSettingsResult.Conflicting )
				{
					ConflictDetected();
				}

				if( onComplete != null )
				{
					onComplete(res);
				}
				return;
			};


			LoadFromServerInternal(cloudResult =>
			{

				var result = cloudResult.result;

				// A successful or conflicting fetch replaces the cache; any other result is passed
				// on and the previous cache is kept.
				if( result == EUserSettingsResult.Success)
				{
					// Caching cloud variables to manage later
					_latestDistantSaveResult = cloudResult;

					string ownerId = null;
					// A null save, a missing id or an id from another device all become
					// Conflicting. On a fresh install, for example, the new GUID never matches the
					// stored id. The cache keeps Success, so a later resolve only merges locally.
					if( _latestDistantSaveResult.distantSave != null 	&& 
						_latestDistantSaveResult.distantSave.GetStoredValue(EEnvDict.Version, "DistantSaveId", out ownerId) && 
						ownerId != null && 
						ownerId == DistantSaveGuid )
					{ 
						ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromCache. A cached distant save has been found but it has been sent by me so no refresh required.");
					}
					else
					{
						ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromCache. A cached distant save has been found. Externally changed so we suppose conflicts.");
						result = EUserSettingsResult.Conflicting;
					}

				}
				else if( result == EUserSettingsResult.Conflicting)
				{
					// Kept so that LoadFromCache can use its distant copy and token later.
					_latestDistantSaveResult = cloudResult;
				}
				onCompleteCheckForConflict(result);
			});
		}

		private void LoadFromServerInternal(Action<DistantUserSettingsResult> onComplete)
		{
			ValbezoDebug.Log($"[DistantUserSettingsSystem] LoadFromServerInternal");

			if ( _cloudDriver != null)
			{
				_cloudDriver.LoadFromServer( (DistantUserSettingsResult result) => {


					if ( onComplete != null)
					{
						onComplete(result);
					}					
				});
			}
			else
			{
				// No cloud driver
				if ( onComplete != null)
				{
					// Carries a null token and null distant save, so nothing is cached from it.
					onComplete(new DistantUserSettingsResult( EUserSettingsResult.FeatureUnavailable,null,null));
				}	
			}
		}

		private void ResolveCloudConflict(Action<EUserSettingsResult> onComplete, UserSettings localSave, DistantUserSettingsResult cloudResult, IUserSettingsConflictResolver resolver)
		{	
			ValbezoDebug.Log($"[DistantUserSettingsSystem] Conflict detected. Auto conflict resolution.");

			// Wrap onComplete to reset conflict variables. Case loaded from cache.
			Action<EUserSettingsResult> onCompleteCheckForConflict = (res) => { 
				
				ValbezoDebug.Log($"[DistantUserSettingsSystem] ResolveCloudConflict completed with result: {res}");

				// Only Success clears the flag; any other result leaves uploads blocked.
				if( res == EUserSettingsResult.Success)  
				{
					IsConflicting = false;
				}

				if( onComplete != null )
				{
					onComplete(res);
				}
				return;
			};


			resolver.SolveConflict(
			delegate (EUserSettingsResult result, UserSettings resolvedSave) { 
			
				if ( result == EUserSettingsResult.Success)
				{
					ValbezoDebug.Log($"[DistantUserSettingsSystem] Conflict resolution successful. LOCAL SAVE WILL BE UPDATED.");
					
					// Save locally each time
					UserSettingsSystem.Instance.SaveWithNewData(resolvedSave);

					// Update cloud if conflicted after client process
					if(cloudResult.result == EUserSettingsResult.Conflicting)
					{
						ResolveCloudConflictInternal( resolvedSave, cloudResult.resultToken, (resolveAttemptResult) => { 

							ValbezoDebug.Log($"[DistantUserSettingsSystem] ResolveCloudConflict completed with result: {resolveAttemptResult}");
							onCompleteCheckForConflict(resolveAttemptResult);							
						});
					}
					else
					{
						ValbezoDebug.Log($"[DistantUserSettingsSystem] ResolveCloudConflict completed with result (no driver level conflict): {result}");

						onCompleteCheckForConflict(result);
					}
					
				}
				else
				{
					ValbezoDebug.LogError($"[DistantUserSettingsSystem] Conflict resolution failed.");
					// A failed resolver run is reported as Conflicting, which keeps the flag set.
					onCompleteCheckForConflict(EUserSettingsResult.Conflicting);
				}

			},UserSettingsSystem.CurrentSave, cloudResult.distantSave);
		}

		/// <summary>
		/// Passes the merged save and the token from the conflicting result to the driver, and
		/// reports only the result code.
		/// </summary>
		private void ResolveCloudConflictInternal(UserSettings resolvedSave, string conflictToken,Action<EUserSettingsResult> onComplete)
		{
			ValbezoDebug.Log($"[DistantUserSettingsSystem] ResolveCloudConflict");

			// Resolve cloud if required
			if ( _cloudDriver != null)
			{
				_cloudDriver.ResolveConflict( resolvedSave, conflictToken, (cloudResult) => {

					// Check final state after resolution
					ValbezoDebug.Log($"[DistantUserSettingsSystem] ResolveCloudConflict completed with result: {cloudResult.result}");

					if(onComplete != null)
					{
						onComplete(cloudResult.result);
					}
				});			
			}
			else
			{ 
				// No driver
				if ( onComplete != null)
				{
					onComplete(EUserSettingsResult.FeatureUnavailable);
				}					
			}
		}
	}
}
