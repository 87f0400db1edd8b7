/*
 * Analytics back end: initialized with a restricted flag, then logs named events with string
 * key-value data.
 */
using System.Collections.Generic;

namespace Valbezo
{
    public interface AnalyticsDriver
    {
        void Initialize(bool bRestricted);
        void LogEvent(string sEventName, Dictionary<string, string> oDict);
    }
}
