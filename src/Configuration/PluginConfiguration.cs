using System.Collections.Generic;
using System.Linq;
using CoverArt.Entities;
using CoverArt.Extensions;

namespace CoverArt.Configuration
{
    /// <summary>
    /// The profiles, keyed by the cleaned path of their folder ("default" for all others), and the
    /// folders that are never enhanced. The host saves and reads it as XML.
    /// </summary>
    public class PluginConfiguration
    {
        public SerializableDictionary<string, ProfileDefinition> Profiles { get; set; } =
            new SerializableDictionary<string, ProfileDefinition> { { "default", new ProfileDefinition() } };

        public List<string> IgnoredFolders { get; set; } = new List<string>();

        /// <summary>
        /// The profile of the innermost folder that holds the path; "default" when none does.
        /// </summary>
        public ProfileDefinition GetProfile(string path)
        {
            return Profiles.Values
                .Where(p => p.Directory != "default" && IsInFolder(path, p.Directory))
                .OrderByDescending(p => CleanPath(p.Directory).Length)
                .FirstOrDefault() ?? Profiles["default"];
        }

        public bool Ignore(string path)
        {
            return IgnoredFolders.Any(folder => IsInFolder(path, folder));
        }

        /// <summary>
        /// One form for folder paths and profile names: forward separators and no trailing one, so
        /// "D:\Movies\" and "D:/Movies" are the same; "default" stays "default".
        /// </summary>
        public static string CleanPath(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/');
        }

        private static bool IsInFolder(string path, string folder)
        {
            if (path == null)
            {
                return false;
            }
            path = CleanPath(path);
            folder = CleanPath(folder);
            return path == folder || path.StartsWith(folder + "/");
        }
    }
}
