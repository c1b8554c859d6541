/*
 * Fixed item-type keys used to look up image sets in a profile and to tell
 * ProfileDefinition.Ignore which set applies; CommonHelper.GetCAItemType maps some library class
 * names onto them.
 */
using MediaBrowser.Controller.Entities;

namespace CoverArt.Entities
{
    public static class CAItemType
    {
        public static string Movie = "Movie";
        public static string Series = "Series";
        public static string Season = "Season";
        public static string Episode = "Episode";
        public static string Trailer = "Trailer";
        public static string Thumb = "Thumb";
        public static string Folder = "Folder";
        public static string Boxset = "BoxSet";
        public static string Person = "Person";
        public static string Collection = "Collection";
        public static string Game = "Game";
        /// <summary>
        /// Also the key used for Audio items.
        /// </summary>
        public static string Album = "Album";
        public static string AutoThumbMovie = "AutoThumbMovie";
    }
}
