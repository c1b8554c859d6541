/*
 * Adds a dictionary lookup that returns a caller-chosen fallback when the key is not present.
 */
using System.Collections.Generic;

namespace CoverArt.NetVips
{
    public static class Extensions
    {
        public static U GetValueOrDefault<T, U>(this Dictionary<T, U> dictionary, T key, U defaultValue)
        {
            // TryGetValue does a single lookup. A null key throws ArgumentNullException instead of
            // returning defaultValue.
            return dictionary.TryGetValue(key, out var result) ? result : defaultValue;
        }
    }
}
