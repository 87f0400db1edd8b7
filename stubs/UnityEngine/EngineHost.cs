/*
 * Part of the Unity 4 engine stand-in (UnityEngine): the driver the start program and the tests
 * use in place of the engine's player loop. One Frame() runs, in the engine's order: pending
 * Starts, FixedUpdate at fixed steps with the trigger pass, Update, Invokes, coroutines, legacy
 * animation and particle clocks, LateUpdate, the deferred Destroys, then a pending level load.
 * OnGUI is not sent, nor is a method named Reset.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		#region State
		sealed class SceneEntry
		{
			public string Name;
			public Action Build;
		}

		static readonly List<SceneEntry> s_scenes = new List<SceneEntry>();
		static float s_fixedStep = 1f / 30f;
		const int MaxStartPasses = 100;
		#endregion

		#region Clock
		/// <summary>Seconds per frame of the virtual clock.</summary>
		public static float FixedStep
		{
			get { return s_fixedStep; }
			set { s_fixedStep = value > 0f ? value : s_fixedStep; }
		}

		public static int FrameCount
		{
			get { return World.FrameCount; }
		}
		#endregion

		#region Frame
		public static void Frame()
		{
			++World.FrameCount;
			Time.s_unscaledDeltaTime = s_fixedStep;
			Time.s_unscaledTime += s_fixedStep;
			Time.s_deltaTime = s_fixedStep * Time.timeScale;
			Time.s_time += Time.s_deltaTime;
			Input.BeginFrame();

			RunPendingStarts();
			RunFixedSteps();
			RunPendingStarts();
			SendToRunning("Update");
			RunInvocations();
			RunCoroutines();
			TickEngineComponents();
			SendToRunning("LateUpdate");
			World.ProcessPendingDestroys();
			Application.ApplyPendingLoad();
		}

		static void RunPendingStarts()
		{
			for(int pass = 0; pass < MaxStartPasses && World.PendingStart.Count > 0; ++pass)
			{
				MonoBehaviour[] pending = World.PendingStart.ToArray();
				World.PendingStart.Clear();
				foreach(MonoBehaviour behaviour in pending)
				{
					if(behaviour._destroyed || behaviour._started || !behaviour._enabledSent)
						continue;
					behaviour._started = true;
					Messages.Call(behaviour, "Start");
				}
			}
		}

		static void RunFixedSteps()
		{
			float step = Time.fixedDeltaTime;
			while(Time.s_fixedTime + step <= Time.s_time + 1e-5f)
			{
				Time.s_fixedTime += step;
				Time.s_inFixedTimeStep = true;
				try
				{
					SendToRunning("FixedUpdate");
					Triggers.Step();
				}
				finally
				{
					Time.s_inFixedTimeStep = false;
				}
			}
		}

		/// <summary>A per-frame message to the started, enabled behaviours of active objects.</summary>
		static void SendToRunning(string message)
		{
			foreach(MonoBehaviour behaviour in World.Behaviours.ToArray())
			{
				if(behaviour._destroyed || !behaviour._started || !behaviour._enabledSent)
					continue;
				Messages.Call(behaviour, message);
			}
		}

		static void RunInvocations()
		{
			float now = Time.time;
			foreach(World.Invocation invocation in World.Invocations.ToArray())
			{
				if(invocation.Due > now || !World.Invocations.Contains(invocation))
					continue;
				World.Invocations.Remove(invocation);
				if(!invocation.Owner._destroyed && !Messages.Call(invocation.Owner, invocation.MethodName))
					Debug.LogError("Trying to Invoke method: " + invocation.Owner.GetType().Name + "." + invocation.MethodName + " couldn't be called.");
			}
		}

		static void RunCoroutines()
		{
			foreach(Coroutine coroutine in World.Coroutines.ToArray())
			{
				if(coroutine._done)
					continue;
				MonoBehaviour owner = coroutine._owner;
				if(owner._destroyed || !owner._gameObject.activeInHierarchy)
				{
					coroutine._done = true;
					continue;
				}
				if(coroutine.IsReady())
					coroutine.Step();
			}
			World.Coroutines.RemoveAll(c => c._done);
		}

		static void TickEngineComponents()
		{
			foreach(Component component in World.EngineComponents.ToArray())
			{
				if(!component._destroyed && component._gameObject.activeInHierarchy)
					component.EngineTick(Time.deltaTime);
			}
		}
		#endregion

		#region Scenes
		/// <summary>A scene Application.LoadLevel can load by name or by registration index.</summary>
		public static void RegisterScene(string name, Action build)
		{
			s_scenes.RemoveAll(s => s.Name == name);
			s_scenes.Add(new SceneEntry { Name = name, Build = build });
		}

		internal static int SceneIndex(string name)
		{
			return s_scenes.FindIndex(s => s.Name == name);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_scenes.Count ? s_scenes[index].Name : null;
		}

		/// <summary>Destroys the roots not kept by DontDestroyOnLoad, then builds the scene.</summary>
		internal static void LoadScene(int index)
		{
			foreach(GameObject go in World.Objects.ToArray())
			{
				if(!go._destroyed && (object)go._transform._parent == null && !go._dontDestroyOnLoad)
					World.DestroyNow(go);
			}
			s_scenes[index].Build();
		}
		#endregion

		#region Application events
		public static void SendApplicationPause(bool paused)
		{
			SendToActive("OnApplicationPause", paused);
		}

		public static void SendApplicationFocus(bool focus)
		{
			SendToActive("OnApplicationFocus", focus);
		}

		static void SendToActive(string message, object argument)
		{
			foreach(MonoBehaviour behaviour in World.Behaviours.ToArray())
			{
				if(!behaviour._destroyed && behaviour._gameObject.activeInHierarchy)
				{
					if(argument == null)
						Messages.Call(behaviour, message);
					else
						Messages.Call(behaviour, message, argument);
				}
			}
		}

		public static bool QuitRequested
		{
			get { return Application.s_quitRequested; }
		}

		/// <summary>End of the run: OnApplicationQuit to all, then every object is destroyed and PlayerPrefs saved.</summary>
		public static void Shutdown()
		{
			SendToActive("OnApplicationQuit", null);
			DestroyAll();
			PlayerPrefs.Save();
		}

		static void DestroyAll()
		{
			foreach(GameObject go in World.Objects.ToArray())
			{
				if(!go._destroyed && (object)go._transform._parent == null)
					World.DestroyNow(go);
			}
			foreach(ScriptableObject asset in World.Assets.ToArray())
				World.DestroyNow(asset);
		}

		/// <summary>Destroys everything and clears the engine state, for a fresh start in the same process.</summary>
		public static void ResetWorld()
		{
			DestroyAll();
			World.Clear();
			Triggers.Reset();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.Reset();
			PlayerPrefs.Reload();
			s_scenes.Clear();
			s_fixedStep = 1f / 30f;
		}

		public static IEnumerable<GameObject> AllObjects
		{
			get { return World.Objects.FindAll(go => !go._destroyed); }
		}
		#endregion

		#region Input
		public static void KeyDown(KeyCode key)
		{
			Input.QueueKey(key, true);
		}

		public static void KeyUp(KeyCode key)
		{
			Input.QueueKey(key, false);
		}

		/// <summary>Down in the next frame, up in the frame after.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.QueueKey(key, true);
			Input.QueueKey(key, false);
		}

		public static void SetMouse(Vector2 position, bool down)
		{
			Input.QueueMouse(position, down);
		}

		public static void SetAxis(string name, float value)
		{
			Input.SetAxis(name, value);
		}
		#endregion
	}
}
