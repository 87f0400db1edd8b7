/*
 * Typed wrappers over System.Enum.Parse that cast the result to T; the overloads without
 * ignoreCase match names without regard to case.
 */
using System;

namespace Valbezo
{
    public static class Enum<T>
    {
        public static T Parse(String value)
        {
            return Enum<T>.Parse(value, true);
        }

        public static T Parse(String value, Boolean ignoreCase)
        {
            // If T is not an enum type, System.Enum.Parse throws.
            return (T)System.Enum.Parse(typeof(T), value, ignoreCase);
        }

        public static Boolean TryParse(String value, out T returnedValue)
        {
            return Enum<T>.TryParse(value, true, out returnedValue);
        }

        public static Boolean TryParse(String value, Boolean ignoreCase, out T returnedValue)
        {
            // Any exception, such as from a null value, an unknown name or a non-enum T, turns
            // into false with default(T).
            try
            {
                returnedValue = (T)System.Enum.Parse(typeof(T), value, ignoreCase);
                return true;
            }
            catch
            {
                returnedValue = default(T);
                return false;
            }
        }
    }
}
