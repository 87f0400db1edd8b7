/*
 * Lazily creates one shared rater whose private constructor reads a build config flag and, only
 * when it equals "true", the rating URL; IsEnable reports whether a URL was loaded and
 * LaunchRateThisApp opens it.
 */
using UnityEngine;

namespace Valbezo
{
    public class RateThisApp
    {
        string _rateUrl = string.Empty;

        static RateThisApp _instance = null;
        public static RateThisApp Instance
        {
            get { 
            if (_instance == null)
            {
                _instance = new RateThisApp();
            } 
                return _instance;
            }
        }

        private RateThisApp ()
        {
            if( PlatformBridge.Instance.GetBuildConfigVariable ("valbezo.rater.enabled")=="true" )
            {
                _rateUrl = PlatformBridge.Instance.GetBuildConfigVariable("valbezo.rater.url");
            } 
        }

        public bool IsEnable()
        {
            // A flag value other than exactly "true" leaves the URL empty, so this returns false.
            return _rateUrl != string.Empty;
        }

        public void LaunchRateThisApp ()
        {
            Application.OpenURL(_rateUrl);
        }
    }
}
