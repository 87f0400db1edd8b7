using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class Vector3Serializable
{
	public float x;
	public float y;
	public float z;
}

namespace Valbezo
{
	public class UserSettings
	{
	    private Dictionary<string, Dictionary<string, object>> _userData = new Dictionary<string, Dictionary<string, object>>();

	    public UserSettings()
		{
		}

        public UserSettings(string jsonSave)
        {
            Dictionary<string, object> dict = Json.Deserialize(jsonSave) as Dictionary<string, object>;
            if (dict == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> item in dict)
            {
                _userData[item.Key] = item.Value as Dictionary<string, object>;
            }
        }

        public UserSettings(UserSettings saveDataToClone)
        {
            _userData = new Dictionary<string, Dictionary<string, object>>();
            foreach (KeyValuePair<string, Dictionary<string, object>> item in saveDataToClone.Data)
            {
                _userData[item.Key] = item.Value != null ? new Dictionary<string, object>(item.Value) : null;
            }
        }

        public Dictionary<string, Dictionary<string, object>> Data { get { return _userData; } }

        public bool Updated { get; set; }

        public string ToJson()
	    {
	        return Json.Serialize(_userData);
	    }

        public override string ToString()
	    {
	        string sRes = string.Empty;
	        sRes += "Save Content. Count=" + _userData.Count + "\n"; 
	        foreach(string sectionName in _userData.Keys)
	        {
	            Dictionary<string,object> dict = _userData[sectionName];
	            sRes += " Dictionary " + sectionName + "\n";

	            foreach(string key in dict.Keys)
	            {
	                sRes += "  " + key + ": " + dict[key].ToString() + "\n";
	            }
	        }

	        return sRes;
	    }

	    public void GetEnvironnementDict(EEnvDict env, out Dictionary<string, object> dict)
	    {
	        string environnement = env.ToString();
	        if (_userData.ContainsKey(environnement))
	        {
	            dict = _userData[environnement];
	        }
	        else
	        {
	            dict = new Dictionary<string,object>();
                _userData[environnement] = dict;
	        }
	    }

	    private void CheckKeyFormat(string key)
	    {
	#if UNITY_EDITOR	
	        string logThing;
            if (!key.Contains(":"))
            {
                logThing = "[Save] Key syntax warning! Keys try to respect '[scope]RrtfgPpiu'. Missing ':':" + key;
                UnityEngine.Debug.Log(logThing);
            }

            if (!System.Text.RegularExpressions.Regex.IsMatch(key, "^[a-z]+:[A-Z]"))
            {
                logThing = "[Save] Key syntax warning! Keys try to respect '[scope]RrtfgPpiu'. Found:" + key;
                UnityEngine.Debug.Log(logThing);
            }
	#endif
	    }

        void SetStoredValueInternal(EEnvDict env, string key, object val)
        {
            CheckKeyFormat(key);

            Dictionary<string, object> dict;
            GetEnvironnementDict(env, out dict);
            
            if (dict.ContainsKey(key))
            {
                dict[key] = val;
            }
            else
            {
                dict.Add(key, val);
            }

            Updated = true;
        }

        public void SetStoredValue(EEnvDict env, string key, string val) { SetStoredValueInternal(env, key, val); }
        public void SetStoredValue(EEnvDict env, string key, float val) { SetStoredValueInternal(env, key, val); }
        public void SetStoredValue(EEnvDict env, string key, int val) { SetStoredValueInternal(env, key, val); }
        public void SetStoredValue(EEnvDict env, string key, long val) { SetStoredValueInternal(env, key, val);  }
        public void SetStoredValue(EEnvDict env, string key, bool val) { SetStoredValueInternal(env, key, val); }

	    private bool GetStoredValueInternal(EEnvDict env, string key, out object val) 
		{
            Dictionary<string, object> dict;
            GetEnvironnementDict(env, out dict);

            return dict.TryGetValue(key, out val);
		}

		public bool GetStoredValue(EEnvDict env, string key, out string val)
		{
			object objVal;
			if (GetStoredValueInternal (env, key, out objVal)) 
            {
                try
                {
                    val = System.Convert.ToString(objVal);
                    return true;
                }
                catch
                {
                    ValbezoDebug.LogError("[Save] Could not convert " + env.ToString() + "/" + key + " to string");
                }
			}

			val = null;
			return false;
		}

		public bool GetStoredValue(EEnvDict env, string key, out float val)
		{
			object objVal;
			if (GetStoredValueInternal (env, key, out objVal)) 
            {
                try
                {
                    val = System.Convert.ToSingle(objVal);
                    return true;
                }
                catch
                {
                    ValbezoDebug.LogError("[Save] Could not convert " + env.ToString() + "/" + key + " to float");
                }
			}

			val = 0.0f;
			return false;
		}

		public bool GetStoredValue(EEnvDict env, string key, out int val)
		{
			object objVal;
			if (GetStoredValueInternal (env, key, out objVal)) 
            {
                try
                {
				    val = System.Convert.ToInt32(objVal);
				    return true;
                }
                catch
                {
                    ValbezoDebug.LogError("[Save] Could not convert " + env.ToString() + "/" + key + " to int");
                }
			}

			val = 0;
			return false;
		}

		public bool GetStoredValue(EEnvDict env, string key, out long val)
		{
			object objVal;
			if (GetStoredValueInternal (env, key, out objVal)) 
            {
                try
                {
				    val = System.Convert.ToInt64(objVal);
				    return true;
                }
                catch
                {
                    ValbezoDebug.LogError("[Save] Could not convert " + env.ToString() + "/" + key + " to long.");
                }
			}

			val = 0L;
			return false;
		}

		public bool GetStoredValue(EEnvDict env, string key, out bool val)
		{
			object objVal;
			if (GetStoredValueInternal (env, key, out objVal)) 
            {
                try
                {
				    val = System.Convert.ToBoolean(objVal);
				    return true;
                }
                catch
                {
                    ValbezoDebug.LogError("[Save] Could not convert " + env.ToString() + "/" + key + " to bool.");
                }
			}

			val = false;
			return false;
		}
	}

}
