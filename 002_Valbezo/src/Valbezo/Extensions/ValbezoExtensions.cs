/*
 * Small helpers: type checks built on Type.IsAssignableFrom, and a ForEach that runs an action on
 * every item of a sequence at once.
 */
using System;
using System.Collections.Generic;

namespace Valbezo.Extensions
{
    public static class ValbezoExtensions
    {
        /// <summary>
        /// Returns true for T itself, for its subclasses and, when T is an interface, for types
        /// that implement it. For example, typeof(string).IsDerivedFromType&lt;object&gt;() is
        /// true.
        /// </summary>
        public static bool IsDerivedFromType<T>(this Type self)
        {
            return typeof(T).IsAssignableFrom(self);
        }

        public static bool IsDerivedFromType(this Type self, Type otherType)
        {
            return otherType.IsAssignableFrom(self);
        }

        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var i in ie)
            {
                action(i);
            }
        }
    }
}
