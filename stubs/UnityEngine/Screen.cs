/*
 * Stand-in for UnityEngine.Screen and SleepTimeout of the Unity 4 engine: a fixed-size screen
 * (1280x720 unless SetResolution changes it) with plain holders for the other settings.
 */
namespace UnityEngine
{
	public sealed class Screen
	{
		internal const int DefaultWidth = 1280;
		internal const int DefaultHeight = 720;
		static int s_width = DefaultWidth;
		static int s_height = DefaultHeight;

		internal static void Reset()
		{
			s_width = DefaultWidth;
			s_height = DefaultHeight;
			fullScreen = false;
			showCursor = true;
			orientation = ScreenOrientation.LandscapeLeft;
			sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static int width
		{
			get { return s_width; }
		}

		public static int height
		{
			get { return s_height; }
		}

		/// <summary>0: the headless screen reports no density.</summary>
		public static float dpi
		{
			get { return 0f; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
			fullScreen = fullscreen;
		}

		public static bool fullScreen { get; set; }

		public static bool showCursor { get; set; } = true;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout
	{
		public const int SystemSetting = -2;
	}
}
