using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaBrowser.Controller.Entities;

namespace CoverArt.Entities
{
    public static class CommonHelper
    {
        /// <summary>
        /// Maps a server type name to a CAItemType key; names not listed pass through unchanged,
        /// e.g. "Movie" stays "Movie".
        /// </summary>
        public static string GetCAItemType(string baseType)
        {
            switch (baseType)
            {
                //This artist is the album artist in MB terms but does get handled like a Person
                case "MusicArtist":
                    return CAItemType.Person;
                //Album is "MusicAlbum" or sometimes an "Audio"
                case "MusicAlbum":
                case "Audio":
                    return CAItemType.Album;
                //Collection is a "CollectionFolder"
                case "CollectionFolder":
                    return CAItemType.Collection;
                default:
                    return baseType;
            }
        }

        /// <summary>
        /// Looked up on every access by exact plugin name.
        /// </summary>
        public static bool GameBrowserInstalled
        {
            get
            {
                return ServerEntryPoint.Instance.ApplicationHost.Plugins.Any(p => p.Name == "GameBrowser");
            }
        }

        /// <summary>
        /// Example: rotation 10 gives d = 10, foreshort = 0.85 and rot = 0.05. Both signs give a
        /// width of 0.85; positive shortens the right edge to y 0.05–0.95, negative the left edge.
        /// Rotation 0 yields (0,0,1,0,0,1,1,1). Above |rotation| 66, foreshort goes negative.
        /// </summary>
        public static SkewRatios GetSkew(int rotation)
        {
            int d = Math.Abs(rotation);
            float foreshort = 1 - .015f * d;
            float rot = .005f * d;

            return rotation <= 0
                ? new SkewRatios(0, rot, foreshort, 0, 0, 1 - rot, foreshort, 1)
                : new SkewRatios(0, 0, foreshort, rot, 0, 1, foreshort, 1 - rot);
        }

        /// <summary>
        /// The projective map of the unit square onto the skew's corners in a width x height image
        /// (Heckbert's square-to-quad), as its matrix entries a, b, c, d, e, f, g, h with i = 1:
        /// (s, t) goes to ((a s + b t + c) / (g s + h t + 1), (d s + e t + f) / (g s + h t + 1)).
        /// </summary>
        public static double[] GetProjection(SkewRatios skew, double width, double height)
        {
            double x0 = skew.TLx * width, y0 = skew.TLy * height, x1 = skew.TRx * width, y1 = skew.TRy * height;
            double x2 = skew.BRx * width, y2 = skew.BRy * height, x3 = skew.BLx * width, y3 = skew.BLy * height;
            double sx = x0 - x1 + x2 - x3, sy = y0 - y1 + y2 - y3;
            double dx1 = x1 - x2, dx2 = x3 - x2, dy1 = y1 - y2, dy2 = y3 - y2;
            double den = dx1 * dy2 - dx2 * dy1;
            double g = (sx * dy2 - dx2 * sy) / den, h = (dx1 * sy - sx * dy1) / den;
            return new[] { x1 - x0 + g * x1, x3 - x0 + h * x3, x0, y1 - y0 + g * y1, y3 - y0 + h * y3, y0, g, h };
        }

        /// <summary>
        /// The extension test ignores case; a name without an extension never matches.
        /// </summary>
        public static bool IsMusic(string filename)
        {
            string ext = Path.GetExtension(filename).ToLower();
            return ext == ".mp3" || ext == ".m3u" || ext == ".wma" || ext == ".m4a" || ext == ".acc" || ext == ".wpl" || ext == ".ape" || ext == ".flac";
        }

        public static bool IsArtistAlbumFolder(string path)
        {
            if (!ServerEntryPoint.Instance.FileSystem.DirectoryExists(path)) return false;

            return ServerEntryPoint.Instance.FileSystem.GetFilePaths(path, false).Any(IsMusic);

        }


        /// <summary>
        /// Fisher–Yates shuffle on a copy, so the input list is left untouched. j may equal i,
        /// which lets an element keep its place.
        /// </summary>
        public static List<T> RandomPermutation<T>(List<T> list)
        {
            var newList = new List<T>(list);
            Random rng = new Random();
            for (int i = 0; i < list.Count; i++)
            {
                int j = rng.Next(i, list.Count);
                // swap i and j
                if (j != i)
                {
                    T tmp = newList[i];
                    newList[i] = newList[j];
                    newList[j] = tmp;
                }
            }
            return newList;
        }
    }
}
