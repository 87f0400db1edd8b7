/*
 * Builds the game's settings from a JSON file in Resources whose name comes from build config. It
 * then asks a server for a newer patch, sending the game id, the version kept in PlayerPrefs and
 * the production flag. A non-empty answer is stored in PlayerPrefs together with its version,
 * merged on top of the base values, and announced with OnLiveVariablesUpdated. An empty or failed
 * answer, a refused request, or a build that does not call the server merges the patch stored
 * earlier instead. A component that survives scene loads calls
 * OnApplicationResume when the app comes back from pause, which asks the server again.
 */
using UnityEngine;
using System;

namespace Valbezo
{
    /// <summary>
    /// Component of the LiveVariableSystem.
    /// The component manage the pause and allows to update the LiveVariable.
    /// </summary>
    public class LiveVariablesSystemComponent : MonoBehaviour
    {
        /// <summary>
        /// Catchs the pause event to force the update of the LiveVariable
        /// </summary>
        /// <param name="pause">Is the app paused or not.</param>
        private void OnApplicationPause(bool pause)
        {
            // Only the unpause transition triggers an update; the pause itself is ignored.
            if (!pause)
            {
				LiveVariablesSystem.Instance.OnApplicationResume();
            }
        }
    }

    /// <summary>
    /// System that load the live variables from different sources.
    /// </summary>
    public class LiveVariablesSystem : ISystem
    {
        #region literals
        /// <summary>
        /// These are keys read from BuildConfigVariables.
        /// </summary>
        private const string    BUILDCONFIG_FILENAME        = "valbezo.game.livevariables";
        private const string    BUILDCONFIG_GAMEID          = "valbezo.game.gameid";
        private const string    BUILDCONFIG_PRODBUILD       = "valbezo.game.prodbuild";
        private const string    BUILDCONFIG_UPDATEONAPPRESUME = "valbezo.game.updateonappresume";
        private const string    BUILDCONFIG_BASEVERSION     = "valbezo.game.livevariableversion";
		private const string    BUILDCONFIG_ENABLED			= "valbezo.livevariables.enabled";
		private const string    BUILDCONFIG_CALLSERVER		= "valbezo.livevariables.callserver";
        /// <summary>
        /// These PlayerPrefs keys hold the version of the last server patch and the patch's JSON
        /// text.
        /// </summary>
        private const string    PLAYERPREF_VERSION          = "LiveVariablesVersion";
        private const string    PLAYERPREF_PATCH            = "LiveVariablesPatch";
        #endregion

        #region params & const
        /// <summary>
        /// Contains the actual LiveVariables.
        /// </summary>
        private LiveVariables   _liveVariables          = null;
        /// <summary>
        /// True if it as been change from the patch or the update.
        /// </summary>
        private bool            _liveVariablesUpdated   = false;
        #endregion

        #region constructors/desctructor
        private static LiveVariablesSystem _instance = null;
        public LiveVariablesSystem() { }
        #endregion

        #region events
        /// <summary>
        /// Event called when the live variables has been updated from the server.
        /// </summary>
        public event Action OnLiveVariablesUpdated;
        #endregion

        #region getters
        /// <summary>
        /// Returns the actual live variables
        /// </summary>
        public LiveVariables LiveVariables
        {
            get
            {
                return _liveVariables;
            }
        }

        /// <summary>
        /// Static getter to the live variables
        /// </summary>
        public static LiveVariables Current
        {
            get
            {
                return Instance.LiveVariables;
            }
        }

        /// <summary>
        /// The file to loads the live variables from.
        /// </summary>
        protected string BaseFileName
        {
            get
            {
                return BuildConfigVariables.Instance.GetVariable(BUILDCONFIG_FILENAME);
            }
        }
        /// <summary>
        /// The game id to access live variables.
        /// </summary>
        protected int GameId
        {
            get
            {
                // Returns -1 when the id is absent; AskPatchToServer refuses to call the server on
                // that value.
                return BuildConfigVariables.Instance.GetVariableAsInteger(BUILDCONFIG_GAMEID, -1);
            }
        }
        /// <summary>
        /// The type of build used.
        /// </summary>
        protected bool ProdBuild
        {
            get
            {
                return BuildConfigVariables.Instance.GetVariableAsBool(BUILDCONFIG_PRODBUILD);
            }
        }
        /// <summary>
        /// True if the server should be asked for newer live variables.
        /// </summary>
        protected bool CallServer
        {
			get
			{
                // An absent key means true, so the server is called unless build config turns it
                // off.
                if (!BuildConfigVariables.Instance.ContainsVariable(BUILDCONFIG_CALLSERVER))
                    return true;

                return BuildConfigVariables.Instance.GetVariableAsBool(BUILDCONFIG_CALLSERVER);
			}
        }

        protected bool UptadeOnApplicationResume
        {
            get
            {
                // An absent key means true, so resume updates happen unless build config turns
                // them off.
                if (!BuildConfigVariables.Instance.ContainsVariable(BUILDCONFIG_UPDATEONAPPRESUME))
                    return true;

                return BuildConfigVariables.Instance.GetVariableAsBool(BUILDCONFIG_UPDATEONAPPRESUME);
            }
        }

		public int BaseLiveVariablesVersion
		{
			get
			{
				// Returns 0 when the build config has no version.
				return BuildConfigVariables.Instance.GetVariableAsInteger(BUILDCONFIG_BASEVERSION, 0);
			}
		}

        /// <summary>
        /// The current version of the server.
        /// </summary>
        public int CurrentLiveVariablesVersion
        {
            get
            {
                // PlayerPrefs returns 0 for a missing key; CheckLiveVariableVersion seeds the key
                // during Initialize.
                return PlayerPrefs.GetInt(PLAYERPREF_VERSION);
            }
            protected set
            {
                // Does not save; callers call PlayerPrefs.Save after setting it.
                PlayerPrefs.SetInt(PLAYERPREF_VERSION, value);
            }
        }

        
        protected string LiveVariablesPatch
        {
            get
            {
                // An empty string means no patch has been stored.
                return PlayerPrefs.GetString(PLAYERPREF_PATCH);
            }
            set
            {
                PlayerPrefs.SetString(PLAYERPREF_PATCH, value);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Use to know if the system has been enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
				return BuildConfigVariables.Instance.GetVariableAsBool(BUILDCONFIG_ENABLED);
            }
        }

        public bool LiveVariablesUpdated
        {
            get
            {
                return _liveVariablesUpdated;
            }
        }

        /// <summary>
        /// Trigger the event that the live variables has been updated.
        /// </summary>
        private void TriggerLiveVariablesUpdated()
        {
            if (OnLiveVariablesUpdated != null)
                OnLiveVariablesUpdated();
        }

        /// <summary>
        /// Creates the game objects to detect pause call of the game.
        /// </summary>
        private void CreateLiveVariableGameObject()
        {
            // The component is only created in play mode. DontDestroyOnLoad keeps it alive across
            // scene loads, so resume events keep arriving.
            if (Application.isPlaying)
            {
                GameObject go = new GameObject("LiveVariableSystem");
                go.AddComponent<LiveVariablesSystemComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
        }

        /// <summary>
        /// Confirm the state of the version in the player prefs. Init it if not.
        /// </summary>
        private void CheckLiveVariableVersion()
        {
            // Only the first run, or a run after ClearPatch, seeds the version from build config.
            // Later runs keep the version the server last returned.
            if (!PlayerPrefs.HasKey(PLAYERPREF_VERSION))
            {
                CurrentLiveVariablesVersion = BaseLiveVariablesVersion;
                PlayerPrefs.Save();
            }

        }

        /// <summary>
        /// Load the base file of the live variables from the resources
        /// </summary>
        private void LoadInitialLiveVariablesFile()
        {
            string resPath = BaseFileName;
            if (string.IsNullOrEmpty(resPath))
            {
                ValbezoDebug.LogError("[LiveVariables] LiveVariableSystem: Base Live Variable file name not defined in build config valbezo.game.livevariables");
                return;
            }
            CreateLiveVariableFromResource(resPath);
        }

        /// <summary>
        /// Load the local patch if it has not been updated from the online file
        /// </summary>
        private void LoadLocalPatch()
        {
            // Once a server patch has been applied in this session, the stored patch is not merged
            // again. A later empty answer, for example after a resume, therefore changes nothing.
            if (_liveVariablesUpdated) // The new variable has write the local patch.
                return;
            
            string patch = LiveVariablesPatch;
            if (string.IsNullOrEmpty(patch))
            {
                ValbezoDebug.Log("[LiveVariables] LiveVariableSystem:: no new patch for live variables, and no local patch. Use only base file.");
                return;
            }
               
            
            ValbezoDebug.Log("[LiveVariables] LiveVariableSystem:: no new patch for live variables. Use the local patch. Version: " + CurrentLiveVariablesVersion + ".");

            // This also marks the variables as updated and raises the event, just as a server
            // patch does.
            UpdateLiveVariableWithJSON(patch);
            
        }
        /// <summary>
        /// Populate the LiveVariable with a resources at the specified path
        /// </summary>
        /// <param name="sResourcePath">The path of the resourec to access from the Resources path.</param>
        private void CreateLiveVariableFromResource(string sResourcePath)
        {
            // The path is relative to a Resources folder and has no extension. Load returns null
            // when no asset is found.
            TextAsset text_asset = (TextAsset)Resources.Load(sResourcePath);
			
			if (text_asset == null)
			{
				Debug.LogWarning("LiveVariablesSystem: The resource " + sResourcePath + " does not exists. Cannot load Live Variables from it. ");
				return;
			}
			
			// The first load creates the object; a later load merges into it.
			if (_liveVariables == null)
            {
                _liveVariables = new LiveVariables(text_asset.text);
            }
            else
            {
                _liveVariables.LoadFromJSONAsString(text_asset.text);
            }
        }
        /// <summary>
        /// Update or initialize the live variables with a JSON string.
        /// </summary>
        /// <param name="liveVariableJSON">The string in JSON containing the new live variables.</param>
        private void UpdateLiveVariableWithJSON(string liveVariableJSON)
        {
			if (_liveVariables == null)
				_liveVariables = new LiveVariables(liveVariableJSON);
			else
				_liveVariables.LoadFromJSONAsString(liveVariableJSON);

			// Set before the event is raised, so handlers and later LoadLocalPatch calls see the
			// flag.
			_liveVariablesUpdated = true;

			TriggerLiveVariablesUpdated();
        }

        /// <summary>
        /// Asks the server update or this live variables.
        /// </summary>
        private void AskPatchToServer()
        {
            bool bIsProduction = ProdBuild;
            int liveVariableVersion = CurrentLiveVariablesVersion;
            int gameId = GameId;
            bool hasBeenAnError = false;

            // A missing production flag is caught by testing the key itself, because the bool
            // getter cannot show that the key is absent.
            if (!BuildConfigVariables.Instance.ContainsVariable(BUILDCONFIG_PRODBUILD))
            {
                ValbezoDebug.LogError("[LiveVariables] LiveVariableSystem: build type not defined in build config: " + BUILDCONFIG_PRODBUILD);
                hasBeenAnError = true;
            }

            if (gameId == -1)
            {
                ValbezoDebug.LogError("[LiveVariables] LiveVariableSystem: game id not defined in build config: " + BUILDCONFIG_GAMEID);
                hasBeenAnError = true;
            }

            if (hasBeenAnError)
            {
                ValbezoDebug.LogError("[LiveVariables] LiveVariableSystem::AskPatchToServer: an error has occurs (see above), the server will not be asked for newer live variables.");
                LoadLocalPatch();
                return;
            }
            

            // ServerAnswer is handed to the request as its callback, so the reply arrives after
            // Initialize has already returned.
            LiveVariablesWebRequest request = new LiveVariablesWebRequest(gameId, liveVariableVersion, bIsProduction, ServerAnswer);
            ValbezoWebService.Instance.ExecuteRequest(request);
        }
        /// <summary>
        /// Function called when the server has answered.
        /// </summary>
        /// <param name="liveVariablePatch">The live variable patch in JSON or null if the live variables did not update.</param>
        /// <param name="liveVariableVersion">The live variables version in any case </param>
        private void ServerAnswer(string liveVariablePatch, int liveVariableVersion)
        {
            // An empty patch means nothing newer; the stored patch, if any, is merged instead.
            if (string.IsNullOrEmpty(liveVariablePatch))
            {
                LoadLocalPatch();
                return;
            }

            // The patch and its version are saved before being applied, so the next request sends
            // this version and the next LoadLocalPatch finds this patch.
            LiveVariablesPatch = liveVariablePatch;
            CurrentLiveVariablesVersion = liveVariableVersion;
            PlayerPrefs.Save();

            ValbezoDebug.Log("[LiveVariables] LiveVariableSystem:: new patch for live variables. Version: " + liveVariableVersion + ".");
            UpdateLiveVariableWithJSON(liveVariablePatch);
        }

        /// <summary>
        /// Clear the patch and the version contained in the player prefs.
        /// </summary>
        public void ClearPatch()
        {
            // Only PlayerPrefs is cleared; the variables in memory stay as they are.
            PlayerPrefs.DeleteKey(PLAYERPREF_PATCH);
            PlayerPrefs.DeleteKey(PLAYERPREF_VERSION);
        }

        /// <summary>
        /// Ask for update from the server if possible.
        /// </summary>
        public void AskUpdate()
        {
			if (CallServer)
			{
				// Pending requests of the same type are removed before a new one is queued.
				ValbezoWebService.Instance.RemovePendingRequestOfType<LiveVariablesWebRequest>();
				AskPatchToServer();
			}
        }

		public void OnApplicationResume()
        {
			// CallServer is tested here and again in AskUpdate; both tests must pass for the
			// server to be asked.
			if(Enabled && UptadeOnApplicationResume && CallServer)
	            AskUpdate();
        }

        /// <summary>
        /// Initialize the system
        /// </summary>
        /// <param name="callback">The function called after the initialisation.</param>
        public void Initialize(Action callback)
        {
            // The version is seeded before the request reads it, and the base file is loaded
            // before any patch can be merged on top.
            if (Enabled)
            {
                CreateLiveVariableGameObject();
                CheckLiveVariableVersion();
                LoadInitialLiveVariablesFile();
 
                // Without a server call the stored patch is merged at once.
                if (CallServer)
                    AskPatchToServer();
                else
                    LoadLocalPatch();
            }
            else
            {
                ValbezoDebug.Log("[LiveVariablesSystem] System is disabled.");
            }
            // The callback runs right away, before any server answer, so callers see only the base
            // values until OnLiveVariablesUpdated is raised.
            if (callback != null)
                callback();
        }
        public bool IsEnable
        {
            // False until a LiveVariables object exists, which happens only after the base file or
            // a patch has loaded.
            get { return Enabled && _liveVariables != null; }
        }

        public static LiveVariablesSystem Instance
        {
            get
            {
                // Created on first access.
                if (_instance == null)
                    _instance = new LiveVariablesSystem();

                return _instance;
            }
        }
        #endregion
    }
}
