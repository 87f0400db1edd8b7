/**
 * This class is a static binder of the javascript interface with its unity plugin.
 **/

using UnityEngine;
using Valbezo;

namespace Valbezo.Game
{
    /// <summary>
    /// Outbound calls are static and go through Application.ExternalCall, which invokes the named
    /// JavaScript function in the hosting page with the arguments in order; the public instance
    /// methods below are the matching callbacks, each taking at most one string, and all but
    /// GetWindowLocationCallback only log.
    /// </summary>
    public class JavaScriptBridge : MonoBehaviour
    {
        /// <summary>
        /// Null until GetWindowLocationCallback runs, which happens only after GetWindowLocation
        /// has asked the page for it.
        /// </summary>
        static private string _windowLocationUrl;

        /// <summary>
        /// Set in Awake, so Instance returns null until a bridge object has woken.
        /// </summary>
        static JavaScriptBridge _instance = null;

        public static JavaScriptBridge Instance
        {
            get
            {
                return _instance;
            }
        }

        public static string WindowLocationUrl
        {
            get
            {
                return _windowLocationUrl;
            }
        }

        /// <summary>
        /// A second bridge logs an error but still takes over Instance; DontDestroyOnLoad keeps
        /// this object alive through the scene load that GetWindowLocationCallback starts.
        /// </summary>
        void Awake()
        {
            if(_instance != null)
                ValbezoDebug.LogError("JavascriptBridge obj Should be unique.");

            _instance = this;

            DontDestroyOnLoad(gameObject);
        }



        /// <summary>
        /// The price goes out as an int with the currency as a separate string; the result comes
        /// back through DoPaymentSuccessCallback or DoPaymentErrorCallback.
        /// </summary>
        static public void DoPayment(string itemId, int paidPrice, string currency, string title, string description)
        {
            Application.ExternalCall ("doPayment", itemId, paidPrice, currency, title, description);
            
        }

        static public void SendRequest(string title, string message, string type, string extraData, string filter, string selectMax)
        {
            Application.ExternalCall("sendRequest", title, message, type, extraData, filter, selectMax);
        }

        static public void SendRequestTo(string title, string message, string type, string extraData, string to)
        {
            Application.ExternalCall("sendRequestTo", title, message, type, extraData, to);
        }

        static public void AddFriend(string friendProviderUserId)
        {
            Application.ExternalCall("addFriend", friendProviderUserId);
        }
        

        static public void PostOnWall(string link, string picture, string name, string caption, string description, string actionName, string actionLink)
        {
            Application.ExternalCall ("postOnWall", 
                                      link,
                                      picture,
                                      name,
                                      caption,
                                      description,
                                      actionName,
                                      actionLink
                                      );
        }

        /// <summary>
        /// Nothing is returned here; WindowLocationUrl changes only when GetWindowLocationCallback
        /// is called.
        /// </summary>
        static public void GetWindowLocation()
        {
            Application.ExternalCall("getWindowLocation");
        }
        
        
        
        /// <summary>
        /// Only logs the order id; no game state changes here.
        /// </summary>
        public void DoPaymentSuccessCallback(string orderId)
        {
            ValbezoDebug.Log("DoPaymentSuccessCallback, orderId = " + orderId);
        }

        public void DoPaymentErrorCallback(string errorMesage)
        {
            ValbezoDebug.Log("DoPaymentErrorCallback, errorMesage = " + errorMesage);
        }
        
        
        
        public void SendRequestCallback(string data)
        {
            ValbezoDebug.Log("SendRequestCallback, data = " + data);
        }

        public void SendRequestToCallback(string data)
        {
            ValbezoDebug.Log("SendRequestToCallback, data = " + data);
        }


        public void AddFriendCallback(string data)
        {
            ValbezoDebug.Log("AddFriendCallback, data = " + data);
        }

        public void PostOnWallSuccessCallback(string postId)
        {
            ValbezoDebug.Log("PostOnWallSuccessCallback, postId = " + postId);
        }
        
        public void PostOnWallErrorCallback()
        {
            ValbezoDebug.Log("PostOnWallErrorCallback");
        }

        /// <summary>
        /// The URL is stored before the "UserSettingsLoader" scene is loaded, so code in that scene
        /// can read WindowLocationUrl; Application.LoadLevel replaces the current scene.
        /// </summary>
        public void GetWindowLocationCallback(string url)
        {
            ValbezoDebug.Log("GetWindowLocationCallback URL = " + url);

            _windowLocationUrl = url;

            Application.LoadLevel("UserSettingsLoader");
        }
        
    }

}
