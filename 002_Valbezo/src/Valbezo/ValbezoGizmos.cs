/*
 * Gizmo line drawings around a world position, in fixed sizes on world axes and independent of any
 * transform. They use the current Gizmos color and work only from OnDrawGizmos-style callbacks.
 * The variable named for X holds world forward, and the one named for Z holds world left.
 */
using UnityEngine;

namespace Valbezo {
	public static class ValbezoGizmos {
		/// <summary>
		/// Draws a 2-unit X on the ground plane and a pole 2 units high. A pennant's two sides meet
		/// 1 unit left of the pole at height 1.75, and the pole closes it between heights 1.5 and
		/// 2.
		/// </summary>
		public static void DrawFlag(Vector3 position) {
			float half = 1;
			Vector3 axisXVector = half * Vector3.forward;
			Vector3 axisZVector = half * Vector3.left;
			Vector3 axisYVector = half * Vector3.up;
			Gizmos.DrawLine(position + axisXVector + axisZVector, position - axisXVector - axisZVector);
			Gizmos.DrawLine(position + axisXVector - axisZVector, position - axisXVector + axisZVector);
			Gizmos.DrawLine(position, position + 2 * axisYVector);
			Gizmos.DrawLine(position + 2 * axisYVector, position + 1.75f * axisYVector + axisZVector);
			Gizmos.DrawLine(position + 1.5f * axisYVector, position + 1.75f * axisYVector + axisZVector);
		}

		/// <summary>
		/// Draws two posts 3 units apart along the left axis and 2 units high, joined at the top
		/// and again at height 1.5.
		/// </summary>
		public static void DrawStartFlag(Vector3 position) {
			float half = 1;
			float side = 1.5f;
			float height = 2;
			Vector3 axisZVector = half * Vector3.left;
			Vector3 axisYVector = half * Vector3.up;
			Gizmos.DrawLine(position + side * axisZVector, position + side * axisZVector + height * axisYVector);
			Gizmos.DrawLine(position - side * axisZVector, position - side * axisZVector + height * axisYVector);
			Gizmos.DrawLine(position + side * axisZVector + height * axisYVector, position - side * axisZVector + height * axisYVector);
			Gizmos.DrawLine(position + side * axisZVector + 0.75f * height * axisYVector,
			                position - side * axisZVector + 0.75f * height * axisYVector);
		}

		/// <summary>
		/// Draws the four space diagonals of a 2-unit cube centred on position.
		/// </summary>
		public static void DrawCubeDiagonals(Vector3 position) {
			float half = 1;
			Vector3 axisXVector = half * Vector3.forward;
			Vector3 axisZVector = half * Vector3.left;
			Vector3 axisYVector = half * Vector3.up;
			Gizmos.DrawLine(position + axisXVector + axisZVector + axisYVector, position - axisXVector - axisZVector - axisYVector);
			Gizmos.DrawLine(position + axisXVector - axisZVector + axisYVector, position - axisXVector + axisZVector - axisYVector);
			Gizmos.DrawLine(position - axisXVector + axisZVector + axisYVector, position + axisXVector - axisZVector - axisYVector);
			Gizmos.DrawLine(position - axisXVector - axisZVector + axisYVector, position + axisXVector + axisZVector - axisYVector);
		}

		/// <summary>
		/// Draws three 2-unit lines through position, along world forward, left and up.
		/// </summary>
		public static void DrawAxisCross(Vector3 position) {
			float half = 1;
			Vector3 axisXVector = half * Vector3.forward;
			Vector3 axisZVector = half * Vector3.left;
			Vector3 axisYVector = half * Vector3.up;
			Gizmos.DrawLine(position + axisXVector, position - axisXVector);
			Gizmos.DrawLine(position + axisZVector, position - axisZVector);
			Gizmos.DrawLine(position + axisYVector, position - axisYVector);
		}
	}
}
