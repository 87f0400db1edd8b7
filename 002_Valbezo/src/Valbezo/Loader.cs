/*
 * Runs the startup loading screen. Awake reads up to ten asset bundle entries from build config
 * and picks a driver for each bundle to build its URL. It then loads the first scene
 * synchronously, asks the player to confirm a remote download, or starts the LoadGame coroutine.
 * LoadGame fetches each bundle through Unity's cache and then loads the first scene
 * asynchronously, switching a small state machine whose states drive the NGUI popups and progress
 * labels from Update. A failed bundle opens a retry popup, and a retry goes through that bundle's
 * driver, whose callback restarts LoadGame. The file also holds the drivers and a separate
 * component that waits for an Android expansion file before loading scene 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Loader : MonoBehaviour
{
// Attributes

	#region State Machine
	private enum ELoaderState
	{
		/// <summary>
		/// NOT_STARTED and COMPLETED have no entry in _states, so SetState to either of them leaves
		/// no current state and Update stops calling OnUpdate.
		/// </summary>
		E_LOADER_STATE_NOT_STARTED,
		E_LOADER_STATE_CONFIRM_DOWNLOAD_POPUP,
		E_LOADER_STATE_LOADING_ASSET_BUNDLES,		
		E_LOADER_STATE_LOADING_MAIN_SCENE,
		E_LOADER_STATE_RETRY_POPUP,
		E_LOADER_STATE_RETRYING,
		E_LOADER_STATE_COMPLETED
		
	}
	
	/// <summary>
	/// A state gets OnEnter when SetState switches to it and OnLeave when SetState switches away.
	/// While it is current, Loader.Update calls its OnUpdate once per frame. The default bodies do
	/// nothing.
	/// </summary>
	protected abstract class LoaderState
	{
		public virtual void OnEnter() { }
		public virtual void OnLeave() { }
		public virtual void OnUpdate() { }
	}
	
	protected class ConfirmDownloadPopupState : LoaderState
	{
		public override void OnEnter ()
		{
			NGUITools.SetActive(_instance._confirmDownloadPopup.gameObject, true);
		}
		
		public override void OnLeave ()
		{
			// This runs when LoadGame's first SetState leaves this state, so starting the load is
			// what hides the confirm popup.
			NGUITools.SetActive(_instance._confirmDownloadPopup.gameObject, false);
		}
	}
	
	protected class LoadingAssetBundlesPopupState : LoaderState
	{
		public override void OnEnter ()
		{			
			// Activate cancel button only for distant asset bundle
			_instance._cancelButton.gameObject.SetActive(_instance._isAssetBundleDistant);
			
			// The description key depends on whether Awake found any uncached distant bundle.
			if (_instance._isAssetBundleDistant)
			{
				_instance._loadingLabelDesc.GetComponent<UILabelValbezo>().KeyLoc = "Loader_FirstTime_Downloading_DORLATO";
			}
			else
			{
				_instance._loadingLabelDesc.GetComponent<UILabelValbezo>().KeyLoc = "Loader_FirstTime_Description";
			}
			
			// The animated sprite is optional; OnEnable hides it and entering either loading state
			// shows it.
			if (_instance._loadingAnimatedSprite!=null)
			{
				_instance._loadingAnimatedSprite.SetActive(true);
			}
		}
		
		public override void OnLeave ()
		{
			_instance._cancelButton.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Sums each live download's progress times its bundle weight, so with weights summing to 1
		/// the total runs from 0 to 1. Bundles already fetched still count fully, because LoadGame
		/// keeps their WWW handles until every bundle is loaded.
		/// </summary>
		public override void OnUpdate ()
		{
			bool bError = false;
			float progress = 0.0f;
			foreach(AssetBundleData data in _instance._bundles)
			{
				if (data._download != null)
				{
					if (data._download.error == null)
					{
						progress += data._download.progress * data._weight;
					}
					else
					{
						// The failed download is disposed and nulled here. LoadGame then finds no
						// asset bundle after its yield and opens the retry popup. The label is not
						// updated on that frame.
						ValbezoDebug.LogError("Downloader error: "+data._download.error+
							". WWW.isDone? "+data._download.isDone);
						bError = true;
						data._download.Dispose();
						data._download = null;
					}
				}
			}
			int iProgress = Mathf.RoundToInt(progress * 100.0f);
			if (!bError)
			{
				_instance._loadingLabelPercent.GetComponent<UILabelValbezo>().KeyLoc = string.Empty;

				string localisation = Valbezo.ValbezoLocManager.GetLocalisation("Loader_FirstTime_Downloading_Size_DORLATO");
				// Sizes are shown to one decimal place. For example, progress 0.75 with
				// _bundlesTotalSize 50 gives Current = RoundToInt(375)/10.0 = 37.5 and Total = 50.
				localisation = localisation.Replace("@Current@", (Mathf.RoundToInt(10f*progress*_instance._bundlesTotalSize)/10.0).ToString());
				localisation = localisation.Replace("@Total@", (Mathf.RoundToInt(10f*_instance._bundlesTotalSize)/10.0).ToString());

				_instance._loadingLabelPercent.text = localisation;
			}
		}		
	}
	
	protected class LoadingMainSceneState : LoaderState
	{
		public override void OnEnter ()
		{
			_instance._loadingLabelDesc.GetComponent<UILabelValbezo>().KeyLoc = "Loader_Description";
			
			if (_instance._loadingAnimatedSprite!=null)
			{
				_instance._loadingAnimatedSprite.SetActive(true);
			}
		}
		
		public override void OnLeave ()
		{
		}
		
		public override void OnUpdate ()
		{
			float progress = 0.0f;
			
			// LoadGame enters this state in the same frame it starts LoadLevelAsync, so
			// _loadingLevel stays null only when no first scene is configured, which shows 0%.
			if (_instance._loadingLevel != null)
			{
				progress = _instance._loadingLevel.progress;
			}
			else
			{
				progress = 0.0f;
			}
			
			ValbezoDebug.Log("[Downloader] Progress="+progress);
			
			// Update progress bar
			_instance._loadingLabelPercent.GetComponent<UILabelValbezo>().KeyLoc = string.Empty;
			_instance._loadingLabelPercent.text = Mathf.RoundToInt(progress * 100.0f) + "%";
		}
		
	}
		
	protected class RetryPopupState : LoaderState
	{
		public override void OnEnter ()
		{
			// _lastAssetBundle is the bundle LoadGame was handling when it failed, so the message
			// depends on that bundle's driver marking it distant or local.
			if (_instance._lastAssetBundle._info.isDistant)
			{
				_instance._retryOrAbortPopupLabel.GetComponent<UILabelValbezo>().KeyLoc = "Loader_FirstTime_DownloadingError";
			}
			else
			{
				_instance._retryOrAbortPopupLabel.GetComponent<UILabelValbezo>().KeyLoc = "Loader_LoadingError";
			}
			NGUITools.SetActive(_instance._retryOrAbortPopup.gameObject, true);
		}
		
		public override void OnLeave ()
		{
			NGUITools.SetActive(_instance._retryOrAbortPopup.gameObject, false);
		}
	}
	
	protected class RetryingState : LoaderState
	{
		public override void OnEnter ()
		{
			// LoadGame clears _cachingAssetBundle before opening the retry popup, so on the usual
			// path the failed bundle's driver is asked to retry.
			if (_instance._cachingAssetBundle)
			{
				// Asset bundles are downloading. Leave spinner then.
				NGUITools.SetActive(_instance._retryOrAbortPopup.gameObject, false);
			}
			else if (_instance._lastAssetBundle._driver.Retry(_instance.OnRetryCompleted))
			{
				// RetryPopupState.OnLeave has already hidden the popup during SetState. A driver
				// that calls back at once starts LoadGame inside Retry, and LoadGame switches to
				// the bundle-loading state before Retry returns. A false return starts nothing.
				NGUITools.SetActive(_instance._retryOrAbortPopup.gameObject, false);
			}
		}
		
		public override void OnLeave ()
		{
		}
	}

	////

	private LoaderState _currentState;
	private Dictionary<ELoaderState, LoaderState> _states;	
	/// <summary>
	/// OnLeave of the old state always runs before the lookup, so a switch to a state with no entry
	/// still closes the old state's UI. _currentState is assigned before OnEnter, so a nested
	/// SetState made from inside OnEnter (as through a retry callback) leaves the right state.
	/// </summary>
	private void SetState(ELoaderState newState)
	{
		ValbezoDebug.Log("[Downloader] Setting state to: " + newState);

		if (_currentState != null)
		{
			_currentState.OnLeave();
		}

		if (_states.ContainsKey(newState))
		{
			_currentState = _states[newState];
			_currentState.OnEnter();
		}
		else
		{
			// there is no state machine for the new state: ignore.
			_currentState = null;
		}
	}

	#endregion

	/// <summary>
	/// Holds one entry per configured bundle. _download is the in-flight WWW, shared with the
	/// progress state, and is nulled on error or after all bundles load. A non-null _assetBundle
	/// marks the bundle as done.
	/// </summary>
	class AssetBundleData
	{
		public string _name = null;
		public float _weight = 0f;
		public int _version;
		public AssetBundleInfo _info;
		public ILoaderDriver _driver = null;
		public WWW _download = null;
		public AssetBundle _assetBundle = null;
	}

///
/// UI
///

	[SerializeField]
	private GameObject _loadingAnimatedSprite;
	[SerializeField]
	private UILabel _loadingLabelPercent;
	
	[SerializeField]
	private UIPanel _retryOrAbortPopup;
	[SerializeField]
	private UILabel _retryOrAbortPopupLabel;
	[SerializeField]
	private UILabel _loadingLabelDesc;

	[SerializeField]
	private UIPanel _confirmDownloadPopup;
	[SerializeField]
	private UIButton _cancelButton;

///
/// DOWNLOAD
///

	private const int MAX_BUNDLES = 10;
	/// <summary>
	/// Filled once in Awake in config index order; LoadGame fetches the bundles in this order.
	/// </summary>
	private List<AssetBundleData> _bundles = new List<AssetBundleData>();

	/// <summary>
	/// The total size printed on the progress label; the summed progress fraction is scaled by it.
	/// </summary>
	private float _bundlesTotalSize;
	private AsyncOperation _loadingLevel = null;

	/// <summary>
	/// Set by LoadGame before each bundle is fetched; the retry states read its info and driver.
	/// </summary>
	private AssetBundleData _lastAssetBundle = null;
	/// <summary>
	/// True from the start of LoadGame until a bundle fails or the scene has loaded.
	/// </summary>
	private bool _cachingAssetBundle = false;
	private bool _isAssetBundleDistant = false;

	/// <summary>
	/// Starts true and is only ever set to true, so ShouldDestroy destroys the loader as soon as
	/// the level load finishes.
	/// </summary>
	private bool _isValbezoGameInitializationDone = true;
	private bool _isLoadingLevelASyncDone = false;

	/// <summary>
	/// The nested state classes reach this loader's UI fields and data only through this static.
	/// </summary>
	protected static Loader _instance = null;

///
/// METHODS
/// 

	private void Awake()
	{
		// This must be set before any SetState call below, because the states read _instance in
		// OnEnter.
		_instance = this;

		// This must come before the BuildConfigVariables reads below, because
		// PlatformBridge.Initialize registers the bridge as their reader.
		Valbezo.PlatformBridge.Instance.Initialize(() => {});

		_states = new Dictionary<ELoaderState, LoaderState>();
		_states.Add(ELoaderState.E_LOADER_STATE_CONFIRM_DOWNLOAD_POPUP, new ConfirmDownloadPopupState());
		_states.Add(ELoaderState.E_LOADER_STATE_LOADING_ASSET_BUNDLES, new LoadingAssetBundlesPopupState());
		_states.Add(ELoaderState.E_LOADER_STATE_LOADING_MAIN_SCENE, new LoadingMainSceneState());
		_states.Add(ELoaderState.E_LOADER_STATE_RETRY_POPUP, new RetryPopupState());
		_states.Add(ELoaderState.E_LOADER_STATE_RETRYING, new RetryingState());
	
		// The root persists across the scene load so that the coroutine and progress display
		// survive it. It is destroyed by ShouldDestroy, or right after a synchronous load.
		DontDestroyOnLoad(gameObject.transform.root.gameObject);

		// Default localization is empty, avoiding harcoded unlocalized text to appear temporarily
		_loadingLabelDesc.GetComponent<UILabelValbezo>().KeyLoc = string.Empty;

		bool isAssetBundleLoadingDisabled = BuildConfigVariables.Instance.GetVariableAsBool("valbezo.authoring.dontLoadAssetBundle");
		if (!isAssetBundleLoadingDisabled)
		{
			// Managing downloader bundles
			_bundlesTotalSize = BuildConfigVariables.Instance.GetVariableAsFloat("valbezo.authoring.asset.bundle.size", 50.0f);		
			// Indexes run from 1 to 10, and the loop stops at the first index with no location, so
			// a gap ends the list.
			for(int i=1; i<MAX_BUNDLES+1; ++i)
			{
				// Get bundle data from build configs
				AssetBundleData data=new AssetBundleData();
				data._name = BuildConfigVariables.Instance.GetVariable("valbezo.authoring.asset.bundle.name."+i);
				string sLoaderLocation = BuildConfigVariables.Instance.GetVariable("valbezo.authoring.asset.bundle.location."+i);

				// No location means no more bundle to manage
				if (string.IsNullOrEmpty(sLoaderLocation)) break;

				data._weight = BuildConfigVariables.Instance.GetVariableAsFloat("valbezo.authoring.asset.bundle.weight."+i, 1f);
				// Every bundle reads the same unindexed version key, with a default of 1.
				data._version = BuildConfigVariables.Instance.GetVariableAsInteger("valbezo.authoring.asset.bundle.version", 1);
				ValbezoDebug.Log("[Downloader] Asset bundle: "+data._name  + ", location: "+sLoaderLocation + ", weight="+data._weight);

				// Create proper driver depending on assetbundle location
				if (sLoaderLocation=="apk")
				{
					// Location "apk" reads from inside the package and "gartaro" builds a query
					// URL. Any other value, including an unknown one, uses the default driver.
					data._driver = new Valbezo.LoaderApkReader();
				}
				else if (sLoaderLocation=="gartaro")
				{					
					data._driver = new Valbezo.LoaderGartaro();
				}
				else
				{
					data._driver = new Valbezo.LoaderDefault();
				}

				// The URL and version from this info form the cache key checked next, and both are
				// passed to LoadFromCacheOrDownload.
				data._info = data._driver.GetAssetBundleInfo(data._name, data._version);

				// The flag is set when any bundle is distant and not already cached.
				bool isBundleDistant = data._info.isDistant;

				// Detect if asset bundle is already in cache
				if (Caching.IsVersionCached(data._info.sUrl, data._version))
				{
					ValbezoDebug.Log("[Downloader] The asset bundle is already cached. "+data._name);
					isBundleDistant = false;
				}
				else
				{
					ValbezoDebug.Log("[Downloader] The asset bundle is distant. "+data._name);
				}

				_isAssetBundleDistant = _isAssetBundleDistant || isBundleDistant;
				_bundles.Add(data);
			}

		}

		// Bundle enabled, yet none is provided. Consider asset bundle loading as disabled.
		bool loadSyncFirstLevel = _bundles.Count == 0
			&& BuildConfigVariables.Instance.GetVariableAsBool("valbezo.authoring.loadFirstSceneSync");

		// Example: when bundle loading is disabled, _bundles stays empty and loadFirstSceneSync
		// chooses between this blocking load and LoadGame, which then skips straight to the scene.
		if (loadSyncFirstLevel)
		{
			// Load game synchroneously
			string sFirstLevelToLaunch = BuildConfigVariables.Instance.GetVariable("valbezo.game.firstScene");
			Application.LoadLevel(sFirstLevelToLaunch);
			// The loader is destroyed right after the synchronous load starts, so none of the
			// state machine runs on this path.
			Destroy(gameObject.transform.root.gameObject);
		}
		else if (_isAssetBundleDistant)
		{
			ValbezoDebug.Log("[Downloader] Opening confirm download dialog. Waiting for player validation to continue.");
			// Nothing is loaded until the player answers the popup; OnPopupYes starts LoadGame.
			SetState(ELoaderState.E_LOADER_STATE_CONFIRM_DOWNLOAD_POPUP);
		}
		else
		{
			ValbezoDebug.Log("[Downloader] No distant asset bundle to download. Loading game directly.");
			StartCoroutine(LoadGame());
		}
	}

	private void Update()
	{	
		if (_currentState != null)
		{
			_currentState.OnUpdate();
		}
	}

	void OnEnable()
	{
		// Default animated sprite is disabled (actived when pressed Yes on popup)
		if (_loadingAnimatedSprite!=null)
		{
			_loadingAnimatedSprite.SetActive(false);
		}
	}

	// Called when is set to be destroyed
	void OnDestroy()
	{
		ValbezoDebug.Log("[Downloader] Destroying loader game object");
	}

	// Coroutine that loads the game (the bundles and the main loading levels only)
	private IEnumerator LoadGame()
	{
		// While this flag is set, a retry click only hides the popup instead of asking a driver to
		// retry.
		_cachingAssetBundle = true;
		ValbezoDebug.Log("[Downloader] LoadGame. Count = " + _bundles.Count);

		if (_bundles.Count > 0)
		{
			SetState(ELoaderState.E_LOADER_STATE_LOADING_ASSET_BUNDLES);

			foreach(AssetBundleData data in _bundles)
			{
				// Bundles loaded by an earlier run are skipped, so a restarted LoadGame resumes at
				// the bundle that failed.
				if (data._assetBundle != null) continue;
				_lastAssetBundle = data;

				AssetBundleInfo info = data._info;
				// Only the part of the URL before '?' is logged, which leaves out query parameters
				// such as the Gartaro app key.
				Debug.Log("[Downloader] Reading asset bundle from '" + (info.sUrl != null ? info.sUrl.Split('?')[0] : null) + "', version=" + data._version);
				data._download = WWW.LoadFromCacheOrDownload(info.sUrl, data._version);
				
				if (data._download != null)
				{
					// Yielding on the WWW waits until it finishes, while the loading state's
					// OnUpdate reads its progress each frame.
					yield return data._download;
					ValbezoDebug.Log("[Downloader] LoaderFromCacheOrDownload completed.");

					// The progress state nulls a failed download, so it can be null after the
					// yield. Then _assetBundle stays null and the failure branch below runs.
					if (data._download != null)
					{
						ValbezoDebug.Log("[Downloader] data._download != null");
						data._assetBundle = data._download.assetBundle;
					}
				}
				
				if (data._assetBundle == null)
				{
					ValbezoDebug.LogError("Could not load the asset bundle!");
					_cachingAssetBundle = false;				
					// The coroutine stops here; a successful driver retry calls OnRetryCompleted,
					// which starts LoadGame again from the first bundle not yet loaded.
					SetState(ELoaderState.E_LOADER_STATE_RETRY_POPUP);
					yield break;
				}
				
				// All good
				ValbezoDebug.Log("[Downloader] Asset bundle loaded.");
			}
		}
		else
		{
			ValbezoDebug.Log("[Downloader] Asset bundle load has been disabled");
		}

		// Release download handles; the loaded asset bundles stay in memory.
		foreach(AssetBundleData bundle in _bundles)
		{
			if (bundle._download != null)
			{
				bundle._download.Dispose();
				bundle._download = null;
			}
		}

		// The scene load starts only after every bundle is in memory.
		SetState(ELoaderState.E_LOADER_STATE_LOADING_MAIN_SCENE);
		
		string gameScene = BuildConfigVariables.Instance.GetVariable("valbezo.game.firstScene");
		
		// When no first scene is configured, the error is logged, but the loader still completes
		// and destroys itself.
		if (!string.IsNullOrEmpty(gameScene))
		{
			_loadingLevel = Application.LoadLevelAsync(gameScene);
			yield return _loadingLevel;
			
			ValbezoDebug.Log("[Downloader] Level loaded");
		}
		else
		{
			ValbezoDebug.LogError("[Downloader] BuildConfig variable 'valbezo.game.firstScene' is not defined!");
		}
		
		// This will hide the 'Retry' popup
		_cachingAssetBundle = false;
		
		_isLoadingLevelASyncDone = true;
		// COMPLETED has no state object, so this only runs the scene state's OnLeave and stops the
		// per-frame updates.
		SetState(ELoaderState.E_LOADER_STATE_COMPLETED);

		// Destroys the loader now if game initialization has already been reported; otherwise
		// ValbezoGameInitIsDone does it later.
		ShouldDestroy();
	}

// UI methods

	// User pressed Yes on distant download confirmation popup
	// 	- hide popup,
	//	- show default animated sprie,
	// 	- start loading first level
	private void OnPopupYes()
	{
		ValbezoDebug.Log("[Downloader] OnPopupYes. Loading game.");
		// The popup is hidden through SetState once LoadGame leaves the confirm state.
		StartCoroutine(LoadGame());
	}
	
	// User pressed No on distant download confirmation popup
	private void OnPopupNo()
	{
		Application.Quit();
	}
	
	// Called by downloader that needs to update cache. When download completes,
	// downloader will announce that it is ready to proceed again
	private void OnRetryCompleted()
	{
		ValbezoDebug.Log("Loader.OnRetryCompleted.");
		// Starts a new LoadGame coroutine, which skips bundles already loaded.
		StartCoroutine(LoadGame());
	}
	
	// When loading fails, player has the choice to retry or abort
	private void OnAbortClick()
	{
		Application.Quit();
	}
	
	// When loading failed, player decided to retry downloading
	private void OnRetryClick()
	{
		// Leaving the retry popup state hides the popup; RetryingState then decides whether to ask
		// the driver.
		SetState(ELoaderState.E_LOADER_STATE_RETRYING);
	}

	/// <summary>
	/// Public signal from game code. It can arrive before or after the level load, and whichever of
	/// the two comes second triggers destruction through ShouldDestroy.
	/// </summary>
	public void ValbezoGameInitIsDone()
    {
        ValbezoDebug.Log("[Downloader] ValbezoGameInitIsDone!");
        _isValbezoGameInitializationDone = true;
		ShouldDestroy();
	}

	/// <summary>
	/// Destroys the root only when both flags are set. Otherwise it logs the missing flag, checking
	/// the level load first.
	/// </summary>
	private void ShouldDestroy()
	{
		if (_isLoadingLevelASyncDone && _isValbezoGameInitializationDone)
		{
			ValbezoDebug.Log("[Downloader] ValbezoGame has been initialized and level loaded! Destroying myself");
			Destroy(gameObject.transform.root.gameObject);
		}
		else if (_isLoadingLevelASyncDone == false)
		{
			ValbezoDebug.Log("[Downloader] Still waiting for loadLevelASyncDone");
		}
		else if (_isValbezoGameInitializationDone == false)
		{
			ValbezoDebug.Log("[Downloader] Still waiting for valbezoGame initialization done");
		}
	}
}

namespace Valbezo
{
	// GARTARO distant loading
	public class LoaderGartaro : ILoaderDriver
	{
		/// <summary>
		/// Builds a query URL to the base URL's index.php carrying the app key and the versioned
		/// file name, and always marks the bundle distant.
		/// </summary>
		public AssetBundleInfo GetAssetBundleInfo(string sAssetBundleName, int iAssetBundleVersion)
		{
			AssetBundleInfo infos = new AssetBundleInfo();
		
			string sConfigVarName;
			// A config flag chooses which of two base URL variables is read.
			if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.downloader.gartaro.dorlato.enabled"))
			{
				sConfigVarName = "valbezo.downloader.gartaro.dorlato.base.url";
			}
			else
			{
				sConfigVarName = "valbezo.downloader.gartaro.base.url";
			}
			
			string sBaseUrl = BuildConfigVariables.Instance.GetVariable(sConfigVarName);
			if (string.IsNullOrEmpty(sBaseUrl))
			{
				ValbezoDebug.LogError("[Downloader] Could not use GARTARO downloader because '" + sConfigVarName + "' is not defined!");
				// Missing values are logged and replaced with placeholders, so a URL is still
				// built.
				sBaseUrl = "INVALID_BASE_URL";
			}
			
			string sGartaroAppKey = BuildConfigVariables.Instance.GetVariable("valbezo.downloader.gartaro.appkey");
			if (string.IsNullOrEmpty(sGartaroAppKey))
			{
				ValbezoDebug.LogError("[Downloader] Could not use GARTARO downloader because 'valbezo.downloader.gartaro.appkey' is not defined!");
				sGartaroAppKey = "INVALID_KEY";
			}
			
			// Use version on name to prevent downloader caching 
			string sName = "v" + iAssetBundleVersion + sAssetBundleName;
			
			ValbezoDebug.Log("[Downloader] GARTARO. Asset bundle name: '" + sName);

			// Example: version 3 with name "main" gives the parameter file=v3main.
			infos.sUrl = sBaseUrl + "/index.php?key=" + sGartaroAppKey + "&file=" + sName;
			infos.isDistant = true;
			
			return infos;
		}		
		
		/// <summary>
		/// Clears Unity's whole asset bundle cache, not just this bundle. It then calls the
		/// callback at once, which restarts LoadGame before Retry returns true.
		/// </summary>
		public bool Retry(System.Action completionCallback)
		{
			Caching.CleanCache();
			completionCallback();
			return true;
		}
	}
	
	public class LoaderApkReader : ILoaderDriver
	{
		/// <summary>
		/// Points at the bundle inside the package through a jar:file URL built from
		/// Application.dataPath, and marks it local.
		/// </summary>
		public AssetBundleInfo GetAssetBundleInfo(string sAssetBundleName, int iAssetBundleVersion)
		{
			AssetBundleInfo infos = new AssetBundleInfo();

			infos.sUrl = "jar:file://" + Application.dataPath+"!/assets/" + sAssetBundleName;
			infos.isDistant = false;

			return infos;
		}

		/// <summary>
		/// Returning false means no callback runs, so LoadGame is not restarted.
		/// </summary>
		public bool Retry(System.Action completionCallback)
		{
			return false;
		}
	}
	
	public class LoaderDefault : ILoaderDriver
	{
		/// <summary>
		/// Without a base URL, editor platforms fall back to a file path relative to the data
		/// folder and count as local, while other platforms count as distant. Any configured base
		/// URL counts as distant.
		/// </summary>
		public AssetBundleInfo GetAssetBundleInfo(string sAssetBundleName, int iAssetBundleVersion)
		{
			AssetBundleInfo infos = new AssetBundleInfo();
			
			// Simple download
			string sBaseUrl = BuildConfigVariables.Instance.GetVariable("valbezo.downloader.simple.base.url");
			if (string.IsNullOrEmpty(sBaseUrl))
			{
				if ((Application.platform==RuntimePlatform.OSXEditor)
				    || (Application.platform==RuntimePlatform.WindowsEditor))
				{
					// Editor builds use local path as default base URL
					infos.isDistant = false;
					sBaseUrl = "file://"+Application.dataPath+"/../../Make/Android/Project/Authoring/DownloadableAssets/";
				}
				else
				{
					// Otherwise download the asset bundle from a server
					infos.isDistant = true;
				}
			}
			else
			{
				// Base URL exists, consider it to be distant
				infos.isDistant = true;
			}
			
			infos.sUrl = sBaseUrl+ "/" + sAssetBundleName;
			return infos;
		}
		
		public bool Retry(System.Action completionCallback)
		{
			// Directly proceed to next state
			completionCallback();
			return true;
		}
	}
	
	public class LoaderGooglePlay : ILoaderDriver
	{
		private System.Action _resumeCallback;
		
		/// <summary>
		/// Asks the Java plugin singleton over JNI for the local path of the expansion file holding
		/// the bundle, yet marks the bundle distant.
		/// </summary>
		public AssetBundleInfo GetAssetBundleInfo(string sAssetBundleName, int iAssetBundleVersion)
		{
			AssetBundleInfo infos = new AssetBundleInfo();

			AndroidJavaObject ajo;
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.valbezo.google.downloader.GoogleDownloaderPlugin"))
			{
				ajo = ajc.CallStatic<AndroidJavaObject>("instance");
			}
			ValbezoDebug.Log("[LoaderGooglePlay] JNI call getLocalPathToExpansionFile");
			infos.sUrl = ajo.Call<string>("getLocalPathToExpansionFile", sAssetBundleName);

			infos.isDistant = true;
			return infos;
		}

		/// <summary>
		/// Stores the callback, clears the cache and asks the plugin to retry. It returns true
		/// without calling back and leaves OnApplicationPause to run the stored callback once.
		/// </summary>
		public bool Retry(System.Action completionCallback)
		{
			_resumeCallback = completionCallback;
			Caching.CleanCache();
			
			AndroidJavaObject ajo;
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.valbezo.google.downloader.GoogleDownloaderPlugin"))
			{
				ajo = ajc.CallStatic<AndroidJavaObject>("instance");
			}
			ValbezoDebug.Log("[LoaderGooglePlay] JNI call retryDownload");
			ajo.Call("retryDownload");
			
			// Will callback after retryDownload is done
			return true;
		}		

		void OnApplicationPause(bool bPause)
		{
			// Called after download retry completion and loading game is needed
			if ((bPause==false) && (_resumeCallback != null))
			{
				_resumeCallback();
				_resumeCallback = null;
			}
		}
	}
}

/// <summary>
/// At wake it checks for the main expansion file and loads scene index 1 when the file is present.
/// When the file is absent it starts a fetch, and when no expansion path exists it quits. After a
/// fetch, each resume checks again and either continues or fetches again.
/// </summary>
public class AndroidGooglePlayDownloaderInitializer : MonoBehaviour {
	bool _obbDownloadLaunched;
	
	void Awake()
	{
		ManageObbDownloading();
	}
	
	/// <summary>
	/// Loads the scene by build index 1, not by name.
	/// </summary>
	void Next() 
	{
		// load next scene
		Application.LoadLevel(1);
	}
	
	void ManageObbDownloading() 
	{
		string sMainFileName = GooglePlayDownloader.GetExpansionFilePath();
		
		if (sMainFileName != null) 
		{
			string sFinalMainPath = GooglePlayDownloader.GetMainOBBPath(sMainFileName);
			
			if (sFinalMainPath != null) 
			{
				Next();
			}
			else 
			{
				// The flag makes OnApplicationPause react only after a fetch was started here.
				_obbDownloadLaunched = true;
				GooglePlayDownloader.FetchOBB();
			}
		}
		else
		{
			Debug.LogError("Missing external storage! Game cannot load its data. Quitting.");
			Application.Quit();
		}
	}
	
	void OnApplicationPause(bool paused)
	{
		Debug.Log("OBBTEST OnApplicationPause "+paused);
		if (!paused && _obbDownloadLaunched)
		{
			// The main expansion file path is found once the download has finished; a null path
			// means the download has not finished yet.
			if (GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath()) != null)
			{
				Next();
			}
			else
			{
				Debug.LogWarning("[ValbezoInitialize] OBB not ready. Trying again.");
				GooglePlayDownloader.FetchOBB();
			}
		}
	}
}
