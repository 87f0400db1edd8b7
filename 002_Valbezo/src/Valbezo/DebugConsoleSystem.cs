/*
 * Reads build settings once to decide whether the debug console is enabled, and can spawn a
 * console prefab that lives across scene loads.
 */
using System;
using UnityEngine;

namespace Valbezo
{
    public class DebugConsoleSystem : ISystem
    {
        private DebugConsoleSystem() { }

        private static DebugConsoleSystem _instance = null;

        public static DebugConsoleSystem Instance
        {
            get
            {
                // Created lazily on first access; the private constructor keeps callers on this
                // single instance.
                if (_instance == null)
                {
                    _instance = new DebugConsoleSystem();
                }
                return _instance;
            }
        }

        public void Initialize(Action callback)
        {
            // Either key must equal exactly "true"; any other value, or a missing one, leaves the
            // console disabled.
            IsEnable = PlatformBridge.Instance.GetBuildConfigVariable("valbezo.debug.displayConsole") == "true" ||
                PlatformBridge.Instance.GetBuildConfigVariable("com.valbezo.game.debug.displayConsole") == "true";

            if (callback != null)
            {
                callback();
            }
        }

        public void InstantiateDebugConsole(DebugConsole debugConsole)
        {
            if (debugConsole != null)
            {
                // A null prefab is ignored with no log, and DontDestroyOnLoad keeps the spawned
                // copy through scene changes.
                var instance = MonoBehaviour.Instantiate(debugConsole);
                MonoBehaviour.DontDestroyOnLoad(instance);
                // A prefab kept inactive gives an inactive copy: the console runs active.
                ((DebugConsole)instance).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Stays false until Initialize has run.
        /// </summary>
        public bool IsEnable
        {
            get; private set;
        }
    }
}
