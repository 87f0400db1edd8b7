/*
 * Keeps a global, static pause flag with events, and none of the calls guard against repeats.
 * Pause raises PauseEvent before setting the flag, and Resume clears the flag first, so listeners
 * see false in both cases. The Paused setter changes the flag without raising any event.
 */
using UnityEngine;

namespace Valbezo
{
    public class InGameStageHelper
    {
        private static bool _paused = false;

        public delegate void func();
        public static event func StartExitEvent;
        public static event func PauseEvent;
        public static event func ResumeEvent;

        // Pause / Unpause
        public static void Pause()
        {
            if(PauseEvent != null)
                PauseEvent();
            _paused = true;
        }
        public static void Resume()
        {
            _paused = false;
            if(ResumeEvent != null)
                ResumeEvent();
        }

        public static void StartExit()
        {
            if(StartExitEvent != null)
                StartExitEvent();
        }

        public static bool Paused
        {
            get
            {
                return _paused;
            }
            set
            {
                _paused = value;
            }
        }
    }
}
