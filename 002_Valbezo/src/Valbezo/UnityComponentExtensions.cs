/*
 * Component helpers for hierarchy paths and for searching up the parent chain.
 */
using UnityEngine;

namespace Valbezo {
    public static class UnityComponentExtensions {
        /// <summary>
        /// An object B under a root A gives /A/B.
        /// </summary>
        public static string GetFullName(this Component comp) {
            Transform currentT = comp.transform;
            string name = comp.name;
            while (currentT.parent != null) {
                currentT = currentT.parent;
                name = currentT.name + "/" + name;
            }
            return "/" + name;
        }

        public static T GetComponentInParent<T>(this Component self) where T : Component {
            T retVal = self.GetComponent<T>();

            // Checks self first, then each parent in turn, and returns null when no object up to
            // the root has a T.
            return retVal == null ? (self.transform.parent != null ? GetComponentInParent<T>(self.transform.parent) : null) : retVal;
        }
    }
}
