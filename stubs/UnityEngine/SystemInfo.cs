/*
 * Stand-in for UnityEngine.SystemInfo of the Unity 4 engine: fixed values describing a headless
 * device, so automatic quality choices repeat.
 */
namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Headless"; }
		}

		public static string deviceUniqueIdentifier
		{
			get { return "00000000000000000000000000000000"; }
		}

		public static int processorCount
		{
			get { return 4; }
		}

		public static string graphicsDeviceName
		{
			get { return "Headless GPU"; }
		}

		public static int graphicsMemorySize
		{
			get { return 512; }
		}

		/// <summary>-1: unknown, as the engine reports on most devices.</summary>
		public static int graphicsPixelFillrate
		{
			get { return -1; }
		}

		public static int graphicsShaderLevel
		{
			get { return 30; }
		}
	}
}
