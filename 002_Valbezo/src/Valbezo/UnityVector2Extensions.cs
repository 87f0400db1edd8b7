/*
 * Component-wise product of two Vector2s; (2, 3) with (4, 5) gives (8, 15).
 */
using UnityEngine;

namespace Valbezo {
    public static class UnityVector2Extensions {
        public static Vector2 MultiplyCoordinates(this Vector2 vec2, Vector2 otherVec2) {
            return new Vector2(
              vec2.x * otherVec2.x,
              vec2.y * otherVec2.y
            );
        }
    }
}
