/*
 * Gives names for the four overlay corners, and holds one overlay's settings: its image path, its
 * corner name and the media-info types it includes, a list that starts empty.
 */
using System.Collections.Generic;

namespace CoverArt.Entities
{
    public struct OverlayPosition
    {
        public static string LowerRight = "Lower Right";
        public static string LowerLeft = "Lower Left";
        public static string UpperRight = "Upper Right";
        public static string UpperLeft = "Upper Left";
    }

    public class OverlayDefinition
    {
        public string Path { get; set; }
        public string Position { get; set; }
        private List<string> _includeTypes = new List<string>();
        public List<string> IncludeTypes { get => _includeTypes; set => _includeTypes = value; }
    }
}
