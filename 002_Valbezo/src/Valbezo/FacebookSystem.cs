/*
 * Keeps a single, lazily created object that wraps a social-network driver and passes login,
 * logout, graph calls, wall posts and app requests on to it. A driver exists only when the
 * platform bridge reports the plugin as enabled. Graph calls, wall posts and app requests are
 * refused when nobody is logged in: they log an error and hand the callback a result whose error
 * is "User not signed in". Initialize and Login both end in OnLowLevelLoginComplete. On success it
 * fetches permissions first, then runs the caller's callback, then raises loginCompletedEvent.
 * Logout sets a flag that makes IsLoggedIn read false at once, whatever the driver says, until the
 * next Login.
 */
using System;
using System.Collections.Generic;
namespace Valbezo
{
    /// <summary>
    /// Singleton class to access to Facebook low level API.
    /// </summary>
    public class FacebookSystem
    {
        /// <summary>
        /// Set by Logout and cleared by Login. While it is set, IsLoggedIn returns false before the
        /// driver is asked, so API, Feed and AppRequest are refused.
        /// </summary>
        private bool                                            _bForceLogout = false;

        /// <summary>
        /// Null whenever the plugin is disabled. Each public method either checks it for null or
        /// goes through IsLoggedIn, which does.
        /// </summary>
        private FacebookDriver                                  _driver;

        /// <summary>
        /// Starts true so that the constructor asks the platform bridge. Once it turns false it is
        /// never set back for the life of the singleton.
        /// </summary>
        private bool                                            _enabled = true;

        /// <summary>
        /// The helper class used to send get and test likes in the good way.
        /// </summary>
        private FacebookLikes                                   _likesHelper = new FacebookLikes();
        /// <summary>
        /// The helper class used to send app request in the good way.
        /// </summary>
        private FacebookAppRequest                              _appRequestHelper = new FacebookAppRequest();
        /// <summary>
        /// The helper class used to send retrieve permission in the good way.
        /// </summary>
        private FacebookPermissions                             _permissionsHelper = new FacebookPermissions();
        /// <summary>
        /// The helper class used to retrieve the profile details in the good way.
        /// </summary>
        private FacebookProfileDetails                          _fbProfileDetailsHelper = new FacebookProfileDetails();

        /// <summary>
        /// Called each time the login is complete. 
        /// If sucessfull login == true
        /// </summary>
        public event Action<bool> loginCompletedEvent;
        /// <summary>
        /// Called when the logout is called.
        /// </summary>
        public event Action loggedOutEvent;

        /// <summary>
        /// Has no null check. Initialize reads it only after testing _enabled, and _enabled is true
        /// only when the constructor created a driver.
        /// </summary>
        internal FacebookDriver Driver
        {
            get { return _driver; }
        }

        /// <summary>
        /// The helper class used to send get and test likes in the good way.
        /// </summary>
        public FacebookLikes LikesHelper
        {
            get { return _likesHelper; }
        }
        /// <summary>
        /// The helper class used to send app request in the good way.
        /// </summary>
        public FacebookAppRequest AppRequestHelper
        {
            get { return _appRequestHelper; }
        }
        /// <summary>
        /// The helper class used to send retrieve permission in the good way.
        /// </summary>
        public FacebookPermissions PermissionsHelper
        {
            get { return _permissionsHelper; }
        }
        public FacebookProfileDetails ProfileDetailsHelper
        {
            get { return _fbProfileDetailsHelper; }
        }

        /// <summary>
        /// Built on the first read of Instance, so the plugin check in the private constructor runs
        /// exactly once.
        /// </summary>
        private static FacebookSystem   _instance = null;
        /// <summary>
        /// Return the instance of this singleton.
        /// </summary>
        public static FacebookSystem Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FacebookSystem();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Return true if the Facebook plugin is currently enabled
        /// </summary>
        public bool IsEnabled
        {
            get { return _enabled; }
        }
        /// <summary>
        /// Return true if the current user is logged
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                // Checked before the driver so that a session the driver still reports after
                // Logout reads as logged out.
                if (_bForceLogout)
                    return false;

                if (_driver != null)
                    return _driver.IsLoggedIn;
                else
                {
                    // This warning is logged on every read while the plugin is disabled, because
                    // API, Feed and AppRequest all read this property.
                    ValbezoDebug.LogWarning("[Facebook][IsLogged] Could not find Facebook Driver.");
                    return false;
                }
            }
        }
       
        private FacebookSystem()
        {
            // check the config files to see if we have to enable Facebook or not.
            if (_enabled)
            {
                // The answer for this plugin identifier decides once and for all whether a driver
                // is created.
                _enabled = PlatformBridge.Instance.IsPluginEnabled("com.valbezo.facebookunity");
            }

            if (_enabled)
            {
                // FacebookDriverUnity is the only driver this class ever creates.
                _driver = new FacebookDriverUnity();
            }
            else
            {
                ValbezoDebug.Log("[Facebook] Facebook has been disabled or is not available on this platform.");
                _driver = null;
                _enabled = false;
            }
        }
        
        /// <summary>
        /// Initialize the Facebook Plugin
        /// </summary>
        /// <param name="appId">The id of the facebook app.</param>
        /// <param name="initCompleted">The function to call after the initialize is complete.</param>
        public void Initialize(string appId, Action initCompleted)
        {
            if (_enabled)
            {
                // An empty id skips driver setup. initCompleted still runs, so a caller waiting on
                // it is not left hanging, but loginCompletedEvent is not raised.
                if (string.IsNullOrEmpty(appId))
                {
                    ValbezoDebug.LogError("[SystemsInitializationStage] AppId Facebook is null or empty.");
                    if (initCompleted != null)
                        initCompleted();
                    return;
                }

                // Once the driver is set up, its current login state is reported as if a login had
                // just finished. A session the driver already holds therefore fetches permissions
                // and raises loginCompletedEvent(true); otherwise the event gets false.
                Driver.Initialize(appId, () => {
                    OnLowLevelLoginComplete(IsLoggedIn, initCompleted);
                });
            }
            else
            {
                // When disabled, only initCompleted runs; neither login event is raised.
                ValbezoDebug.LogWarning("[Facebook][Initialize] Could not find Facebook Driver or Facebook has been disabled.");
                if (initCompleted != null)
                    initCompleted();
            }
        }

        public string AccessToken
        {
            // Returns an empty string when there is no driver, so callers can test it with
            // string.IsNullOrEmpty.
            get { if(_driver != null) return _driver.AccessToken; else return string.Empty; }
        }

        /// <summary>
        /// Call the login to the Facebook API
        /// </summary>
        public void Login(string  scope = "", ValbezoFacebookDelegate onLoginComplete = null)
        {
            // Cleared before the driver call so that this login's result counts in IsLoggedIn.
            _bForceLogout = false;

            if (_driver != null)
            {
                // Success means the result carries no error. The caller's delegate runs inside the
                // completion wrapper, so it sees permissions already fetched and runs before
                // loginCompletedEvent.
                _driver.Login(scope, (ValbezoFBResult result) => { OnLowLevelLoginComplete(result.Error == null, () => { if (onLoginComplete != null) onLoginComplete(result); });});
            }
            else
            {
                ValbezoDebug.LogWarning("[Facebook][Login] Could not find Facebook Driver.");
            }
        }
    
        /// <summary>
        /// Check if the login is complete and trigger the event.
        /// </summary>
        private void OnLowLevelLoginComplete(bool success, Action onDone)
        {
            // Order matters: the caller's own callback runs before subscribers of
            // loginCompletedEvent are told of the outcome.
            Action callbackWrapper = () => {
                if (onDone != null)
				{
					onDone();
				}

				if (loginCompletedEvent != null)
					loginCompletedEvent(success);
			};

			//retrieve the permissions, only on success
			if (success)
			{
				// The wrapper is passed to GetPermissions as its completion callback, so both the
				// callback and the event wait for the permissions request.
				PermissionsHelper.GetPermissions(callbackWrapper);
			}
			else 
			{
				callbackWrapper();
			}
        }

        /// <summary>
        /// Logout the current user
        /// </summary>
        public void Logout()
        {
            // Sometimes the logout could be called before the login has completed.
            // To handle that, forceLogout is used
            _bForceLogout = true;

            // By this point the force flag is already set, so IsLoggedIn is false from here on
            // even when no driver exists.
            if (_driver != null)
            {
                // loggedOutEvent is raised only after the driver has logged out, and only when a
                // driver exists.
                _driver.Logout();
                ValbezoDebug.Log("[Facebook][Logout] Done");
                // trigger the events to let other systems know that the user is logged out.
                if (loggedOutEvent != null)
                    loggedOutEvent();
            }
            else
            {
                ValbezoDebug.LogWarning("[Facebook][Logout] Could not find Facebook Driver.");
            }
        }

        /// <summary>
        /// Execute the Graph api request on Facebook server with the parameters
        /// </summary>
        /// <example>
        /// FacebookSystem.Instance.API("me", ValbezoHttpMethod.GET, new Dictionary<string, string> { { "fields" , "id,email"} }, (ValbezoFBResult result) => { ValbezoDebug.Log("response=" + result.Response.ToString()); });
        /// </example>
        /// <param name="graphPath">The path on the facebook server to execute. (Could be "me", or @"me/picture")</param>
        /// <param name="httpMethod">The http method to use POST or GET.</param>
        /// <param name="parameters">The parameters to send with it.</param>
        /// <param name="completionHandler">The delegate called when the Graph Api return a result. The result must be check on error to know if it is an error.</param>
        public void API(string graphPath, ValbezoHttpMethod httpMethod, Dictionary<string, string> parameters = null, ValbezoFacebookDelegate completionHandler = null)
        {
            // IsLoggedIn is true only with a non-null driver, so _driver can be used without
            // another check. A refused call still reaches the handler with an error result, the
            // same shape as a server failure.
            if (IsLoggedIn)
                _driver.API(graphPath, httpMethod, parameters, completionHandler);
            else
            {
                ValbezoDebug.LogError("[Facebook] API: user is not signed. Aborting");
                if (completionHandler != null)
                    completionHandler(new ValbezoFBResult(null, "User not signed in", null));
            }
        }

        /// <summary>
        /// Call the feed modal to allow user to send an new message on their wall feed.
        /// </summary>
        /// <param name="toId">user id name "me" or NULL.</param>
        /// <param name="link">Link to attach at the message on the feed.</param>
        /// <param name="linkName">name value for the link.</param>
        /// <param name="linkCaption">caption value for the link.</param>
        /// <param name="linkDescription">description value for the link.</param>
        /// <param name="picture">url of a media to attach at the message.</param>
        /// <param name="mediaSource">probably the same value as for the picture parameter.</param>
        /// <param name="actionName">Action for the Tell Friends section or ticker.</param>
        /// <param name="actionLink">Video for the Tell Friends Section or Ticker.</param>
        /// <param name="reference">category attribution for stories.</param>
        /// <param name="properties">Set of properties to include in the story.</param>
        /// <param name="callback">The delegate called when the action finished.</param>
        public void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, ValbezoFacebookDelegate callback = null)
        {
            // Uses the same guard and failure result as API. Every argument is passed on to the
            // driver unchanged.
            if (IsLoggedIn)
                _driver.Feed(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, actionName, actionLink, reference, properties, callback);
            else
            {
                ValbezoDebug.LogError("[Facebook] Feed: user is not signed. Aborting");
                if(callback != null)
                    callback(new ValbezoFBResult(null, "User not signed in", null));
            }
        }

        /// <summary>
        /// Only logs. The value is neither trimmed nor rejected, and the request goes ahead
        /// whatever its length.
        /// </summary>
        private void PrintErrorIfStringTooLong(string stringName, string stringValue, int maxSize)
        {
            if (stringValue.Length > maxSize)
            {
                ValbezoDebug.LogError("[Facebook] Parameter " + stringName + " is too long. Current size=" + stringValue.Length + ". Max size=" + maxSize);
            }
        }


        /// <summary>
        /// Set a request to send to your friends.
        /// </summary>
        /// <param name="message">The message to send in the request.</param>
        /// <param name="to">Array of facebook Ids (or names) to send the request to.</param>
        /// <param name="filters">OPTIONAL Could be app_users(played the game at least once) or app_non_users(never played the game).</param>
        /// <param name="excludeIds">Array of facebook Ids to exclude.</param>
        /// <param name="maxRecipients">MaxRecipients of people to send the request.</param>
        /// <param name="data">Data to store in the request.</param>
        /// <param name="title">Title of the request.</param>
        /// <param name="callback">Delegate called when it is done.</param>
        public void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", ValbezoFacebookDelegate callback = null)
        {
            // Limits are 60, 255 and 50 characters. A 70-character message logs "Current size=70.
            // Max size=60" and is still sent.
            PrintErrorIfStringTooLong("AppRequest.message", message, 60);
            PrintErrorIfStringTooLong("AppRequest.data", data, 255);
            PrintErrorIfStringTooLong("AppRequest.title", title, 50);

            // A refused request calls back with the same "User not signed in" error result as API
            // and Feed.
            if (IsLoggedIn)
                _driver.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
            else
            {
                ValbezoDebug.LogError("[Facebook] AppRequest: user is not signed. Aborting");
                if (callback != null)
                    callback(new ValbezoFBResult(null, "User not signed in", null));
            }
        }
    }
}
