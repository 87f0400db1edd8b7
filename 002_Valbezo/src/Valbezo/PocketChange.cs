using UnityEngine;

namespace Valbezo
{
    /// <summary>
    /// Wrapper for PocketChange
    /// Check PocketChangeAndroid.cs for Android specific code
    /// </summary>
    public class PocketChange
    {
        private PocketChangeDriver          _driver;
        private static PocketChange         _instance = null;

        public static PocketChange instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PocketChange();
                }
                return _instance;
            }
        }

        public bool enabled
        {
            get { return _driver != null; }
        }

        public PocketChange()
        {
            if( PlatformBridge.Instance.IsPluginEnabled ("com.valbezo.pocketchange") )
            {
                #if UNITY_ANDROID
                _driver = new PocketChangeAndroid();
                #endif
            }
        }

        public void Initialize()
        {
            if (_driver != null)
            {
                _driver.Initialize();
            }
        }

        public void OpenShop()
        {
            if (_driver != null)
            {
                _driver.OpenShop();
            }
        }

        public bool HasReward()
        {
            if (_driver != null)
            {
                return _driver.HasReward();
            }
            return false;
        }

        public void DisplayReward()
        {
            if (_driver != null)
            {
                _driver.DisplayReward();
            }
        }

        public void RewardTokens()
        {
            if (_driver != null)
            {
                _driver.RewardTokens(100);
            }
        }
    }
}
