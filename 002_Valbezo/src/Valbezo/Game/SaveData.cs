/*
 * Serializable holder for sectioned key/value data, keyed by the EEnvDict value itself rather than
 * by its name.
 */
using System.Collections.Generic;

namespace Valbezo.Game
{
	[System.Serializable]
	public class SaveData{

	    public Dictionary <EEnvDict, Dictionary<string, object>> _userData = new Dictionary<EEnvDict, Dictionary<string, object>>();

	    public SaveData()
		{
		}

        public Dictionary<EEnvDict, Dictionary<string, object>> Data { get { return _userData; } }
	}

}
