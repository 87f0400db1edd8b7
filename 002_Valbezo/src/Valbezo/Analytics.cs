/*
 * The analytics front: LogEvent hands each event to the analytics drivers and, while the debug
 * console is on, keeps it in the internal list that HUDAnalyticsEventStage shows (key = event
 * name, value = the event as text). The drivers are initialized on the first event, restricted
 * when the player's age criteria are not met.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
	public class Analytics
	{
		private static Analytics _instance = null;

		public static Analytics instance
		{
			get
			{
				if(_instance == null)
					_instance = new Analytics();
				return _instance;
			}
		}

		private readonly List<AnalyticsDriver> _drivers = new List<AnalyticsDriver>();
		private readonly List<KeyValuePair<string, string>> _internalEvents = new List<KeyValuePair<string, string>>();
		private bool _driversInitialized = false;

		private Analytics()
		{
			_drivers.Add(new AnalyticsLogDriver());
		}

		/// <summary>Internal events are kept for the debug screen while the debug console is on.</summary>
		public bool InternalEventsAreEnabled
		{
			get { return DebugConsoleSystem.Instance.IsEnable; }
		}

		public IEnumerable<KeyValuePair<string, string>> InternalEvents
		{
			get { return _internalEvents; }
		}

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			if(!_driversInitialized)
			{
				bool restricted = !LegalTermsSystem.Instance.AgeCriteriaMet;
				foreach(AnalyticsDriver driver in _drivers)
					driver.Initialize(restricted);
				_driversInitialized = true;
			}
			foreach(AnalyticsDriver driver in _drivers)
				driver.LogEvent(eventName, parameters);

			if(InternalEventsAreEnabled)
			{
				string text = eventName;
				if(parameters != null && parameters.Count > 0)
					text += " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
				_internalEvents.Add(new KeyValuePair<string, string>(eventName, text));
			}
		}
	}
}
