/*
 * Provides a dictionary lookup that returns a caller-chosen fallback instead of throwing when the
 * key is absent.
 */
using System.Collections.Generic;

namespace CoverArt.Skia
{
    public static class Extensions
    {
        public static U GetValueOrDefault<T, U>(this Dictionary<T, U> dictionary, T key, U defaultValue)
        {
            // A present key returns its stored value even when that value equals defaultValue.
            if (dictionary.TryGetValue(key, out U value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
