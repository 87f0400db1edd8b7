/*
 * Stand-in for the analytics back end (an outside service): writes each event to the log.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
	public class AnalyticsLogDriver : AnalyticsDriver
	{
		private bool _restricted;

		public void Initialize(bool bRestricted)
		{
			_restricted = bRestricted;
			ValbezoDebug.Log("[AnalyticsLogDriver] Initialize restricted=" + bRestricted);
		}

		public void LogEvent(string sEventName, Dictionary<string, string> oDict)
		{
			string parameters = oDict == null ? "" : string.Join(", ", oDict.Select(p => p.Key + "=" + p.Value).ToArray());
			ValbezoDebug.Log("[AnalyticsLogDriver] " + sEventName + (_restricted ? " (restricted) " : " ") + parameters);
		}
	}
}
