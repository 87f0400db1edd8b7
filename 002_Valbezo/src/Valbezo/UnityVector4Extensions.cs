/*
 * Vector4 helpers: drop w to get a Vector3, or read x, y, z and w as a Color's r, g, b and a.
 */
using UnityEngine;

namespace Valbezo {
    public static class UnityVector4Extensions {
        public static Vector3 XYZ(this Vector4 vec4) {
            return new Vector3(vec4.x, vec4.y, vec4.z);
        }

        public static Color ToColor(this Vector4 vec4) {
            return new Color(vec4.x, vec4.y, vec4.z, vec4.w);
        }
    }
}
