/*
 * Vector3 helpers: a component-wise product, two-component swizzles that take the named axes in
 * order, and conversion to a Color with x, y and z as r, g and b.
 */
using UnityEngine;

namespace Valbezo {
    public static class UnityVector3Extensions {
        public static Vector3 MultiplyCoordinates(this Vector3 vec3, Vector3 otherVec3) {
            return new Vector3(
              vec3.x * otherVec3.x,
              vec3.y * otherVec3.y,
              vec3.z * otherVec3.z
            );
        }

        public static Vector2 XY(this Vector3 vec3) {
            return new Vector2(vec3.x, vec3.y);
        }

        /// <summary>
        /// The first named axis goes to x, so YX of (1, 2, 3) is (2, 1).
        /// </summary>
        public static Vector2 YX(this Vector3 vec3) {
            return new Vector2(vec3.y, vec3.x);
        }

        public static Vector2 XZ(this Vector3 vec3) {
            return new Vector2(vec3.x, vec3.z);
        }

        public static Vector2 ZX(this Vector3 vec3) {
            return new Vector2(vec3.z, vec3.x);
        }

        public static Vector2 YZ(this Vector3 vec3) {
            return new Vector2(vec3.y, vec3.z);
        }

        public static Vector2 ZY(this Vector3 vec3) {
            return new Vector2(vec3.z, vec3.y);
        }

        /// <summary>
        /// Alpha defaults to 1, fully opaque; the overload below takes it explicitly.
        /// </summary>
        public static Color ToColor(this Vector3 vec3) {
            return new Color(vec3.x, vec3.y, vec3.z, 1);
        }

        public static Color ToColor(this Vector3 vec3, float alpha) {
            return new Color(vec3.x, vec3.y, vec3.z, alpha);
        }
    }
}
