/*
 * Stand-in for the immediate-mode GUI and gizmos of the Unity 4 engine (UnityEngine): GUI,
 * GUIStyle, GUIStyleState and Gizmos. OnGUI and OnDrawGizmos are never sent here;
 * the calls do nothing and the settings are held.
 */
namespace UnityEngine
{
	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class GUIStyle
	{
		public GUIStyle()
		{
		}

		public TextAnchor alignment { get; set; }

		public int fontSize { get; set; }

		public FontStyle fontStyle { get; set; }

		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static Color backgroundColor { get; set; } = Color.white;

		public static Color contentColor { get; set; } = Color.white;

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static void Label(Rect position, Texture image)
		{
		}

		public static void Box(Rect position, string text)
		{
		}
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
