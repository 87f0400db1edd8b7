/*
 * Stand-in for UnityEngine.Time of the Unity 4 engine, driven by one virtual clock: every frame
 * advances by EngineHost.FixedStep (scaled by timeScale), so runs repeat exactly.
 */
namespace UnityEngine
{
	public sealed class Time
	{
		#region Clock state (set by EngineHost)
		internal static float s_time;
		internal static float s_deltaTime;
		internal static float s_unscaledTime;
		internal static float s_unscaledDeltaTime;
		internal static float s_fixedTime;
		internal static bool s_inFixedTimeStep;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;

		internal static void Reset()
		{
			s_time = s_deltaTime = s_unscaledTime = s_unscaledDeltaTime = s_fixedTime = 0f;
			s_inFixedTimeStep = false;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
		}
		#endregion

		/// <summary>Scaled time at the start of the frame (the fixed time inside FixedUpdate).</summary>
		public static float time
		{
			get { return s_inFixedTimeStep ? s_fixedTime : s_time; }
		}

		public static float deltaTime
		{
			get { return s_inFixedTimeStep ? s_fixedDeltaTime : s_deltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value > 0f ? value : 0f; }
		}

		public static float realtimeSinceStartup
		{
			get { return s_unscaledTime; }
		}

		public static int frameCount
		{
			get { return World.FrameCount; }
		}
	}
}
