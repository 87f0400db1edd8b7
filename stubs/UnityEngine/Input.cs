/*
 * Stand-in for UnityEngine.Input of the Unity 4 engine: a per-frame snapshot of keys, mouse and
 * axes set by the host (EngineHost.KeyDown/KeyUp/PressKey/SetMouse/SetAxis). A change given
 * between two frames shows in the next frame; Down/Up are true only in that edge frame. A second
 * edge of the same key waits for the frame after. No touch screen: touchCount is 0.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		struct InputEvent
		{
			public bool IsMouse;
			public KeyCode Key;
			public bool Down;
			public Vector2 Position;
		}

		#region State
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly List<InputEvent> s_pending = new List<InputEvent>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Vector3 s_mousePosition;

		static Input()
		{
			Reset();
		}

		internal static void Reset()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_pending.Clear();
			s_axes.Clear();
			s_axes["Horizontal"] = 0f;
			s_axes["Vertical"] = 0f;
			s_mousePosition = Vector3.zero;
		}
		#endregion

		#region Host side
		internal static void QueueKey(KeyCode key, bool down)
		{
			s_pending.Add(new InputEvent { Key = key, Down = down });
		}

		internal static void QueueMouse(Vector2 position, bool down)
		{
			s_pending.Add(new InputEvent { IsMouse = true, Key = KeyCode.Mouse0, Down = down, Position = position });
		}

		internal static void SetAxis(string name, float value)
		{
			s_axes[name] = value;
		}

		/// <summary>Applies the queued changes for the new frame, one edge per key.</summary>
		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			int applied = 0;
			for(; applied < s_pending.Count; ++applied)
			{
				InputEvent e = s_pending[applied];
				bool changes = e.Down != s_held.Contains(e.Key);
				if(changes && (s_down.Contains(e.Key) || s_up.Contains(e.Key)))
					break;
				if(e.IsMouse)
					s_mousePosition = new Vector3(e.Position.x, e.Position.y, 0f);
				if(!changes)
					continue;
				if(e.Down)
				{
					s_held.Add(e.Key);
					s_down.Add(e.Key);
				}
				else
				{
					s_held.Remove(e.Key);
					s_up.Add(e.Key);
				}
			}
			s_pending.RemoveRange(0, applied);
		}
		#endregion

		#region Keys
		public static bool GetKey(KeyCode key)
		{
			return s_held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_down.Contains(key);
		}
		#endregion

		#region Axes
		public static float GetAxis(string axisName)
		{
			float value;
			if(!s_axes.TryGetValue(axisName, out value))
				throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
			return Mathf.Clamp(value, -1f, 1f);
		}

		/// <summary>No pad is connected.</summary>
		public static string[] GetJoystickNames()
		{
			return new string[0];
		}
		#endregion

		#region Mouse and touch
		static KeyCode MouseKey(int button)
		{
			return KeyCode.Mouse0 + button;
		}

		public static bool GetMouseButton(int button)
		{
			return s_held.Contains(MouseKey(button));
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_down.Contains(MouseKey(button));
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_up.Contains(MouseKey(button));
		}

		/// <summary>Pixels from the bottom-left corner.</summary>
		public static Vector3 mousePosition
		{
			get { return s_mousePosition; }
		}

		public static int touchCount
		{
			get { return 0; }
		}
		#endregion
	}
}
