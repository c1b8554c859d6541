/*
 * Tests how folder profiles are chosen, honoured and stored. Every case starts a NetVips host and
 * registers profiles in the static Plugin.Config through AddProfile. The cases then check four
 * things: which profile an item path resolves to, whether ignored folders and the ignore tag stop
 * enhancement, how a profile's type map translates frame types, and whether a saved configuration
 * reads back unchanged when a second host starts. Everything a test writes to Plugin.Config is
 * seen by every later call in that test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.Configuration;
using CoverArt.Entities;
using CoverArt.Extensions;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Model.Entities;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Job 2: profiles by folder, ignoring, type map, configuration as XML.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test case, so each case starts its own host before
        /// it adds any profile.
        /// </summary>
        private readonly ExampleHost _host = TestHost.Start("NetVips");

        private static ProfileDefinition AddProfile(string directory)
        {
            var profile = new ProfileDefinition { Directory = directory };
            // The profile is stored under the cleaned path, while Directory keeps the text as
            // given. The round-trip test relies on this: "/media/kids/" is keyed as "/media/kids"
            // but read back with its trailing slash.
            Plugin.Config.Profiles[PluginConfiguration.CleanPath(directory)] = profile;
            return profile;
        }

        /// <summary>
        /// With profiles at "/media/movies" and "/media/movies/kids/", a path under kids takes the
        /// deeper profile, and backslash paths resolve the same way. "/media/moviesextra" does not
        /// match "/media/movies", so matching is by whole folder rather than string prefix. A null
        /// path falls back to "default".
        /// </summary>
        [Theory]
        [InlineData("/media/movies/kids/Up (2009)/up.mkv", "/media/movies/kids/")]
        [InlineData("/media/movies/Heat/heat.mkv", "/media/movies")]
        [InlineData("\\media\\movies\\kids\\Up\\up.mkv", "/media/movies/kids/")]
        [InlineData("/media/movies", "/media/movies")]
        [InlineData("/media/moviesextra/a.mkv", "default")]
        [InlineData("/other/a.mkv", "default")]
        [InlineData(null, "default")]
        public void GetProfile_PicksTheInnermostFolderProfile(string itemPath, string expectedDirectory)
        {
            AddProfile("/media/movies");
            AddProfile("/media/movies/kids/");

            Assert.Equal(expectedDirectory, Plugin.Config.GetProfile(itemPath).Directory);
        }

        [Fact]
        public async Task ProfileOfTheItemsFolder_IsTheOneThatDraws()
        {
            // The 400x600 poster stays 400x600 under the Plain set, but is placed in the default
            // 650x900 movie frame elsewhere.
            var poster = TestHost.Image(400, 600, 200, 30, 30);
            // The profile is given as a Windows path with a trailing backslash, yet it must still
            // match the forward-slash item path below.
            AddProfile("D:\\Media\\Plain\\").ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "Plain" };

            var plain = await _host.Enhance(TestHost.Item<Movie>(poster, "D:/Media/Plain/Heat/heat.mkv"), ImageType.Primary);
            var framed = await _host.Enhance(TestHost.Item<Movie>(poster, "D:/Media/Other/heat.mkv"), ImageType.Primary);

            Assert.Equal((400, 600), TestHost.SizeOf(plain));
            Assert.Equal((650, 900), TestHost.SizeOf(framed));
        }

        /// <summary>
        /// An ignored folder covers itself and everything below it, in either separator style, but
        /// "/media/skipped" is a different folder. The ignore tag matches regardless of case, and
        /// an item with no path and no tag is still enhanced.
        /// </summary>
        [Theory]
        [InlineData("/media/skip/Heat/heat.mkv", new string[0], false)]
        [InlineData("/media/skip", new string[0], false)]
        [InlineData("C:\\media\\skip\\heat.mkv", new string[0], false)]
        [InlineData("/media/skipped/heat.mkv", new string[0], true)]
        [InlineData("/media/movies/heat.mkv", new[] { "ca-ignore" }, false)]
        [InlineData(null, new[] { "CA-Ignore" }, false)]
        [InlineData(null, new string[0], true)]
        public async Task IgnoredFoldersAndTheIgnoreTag_LeaveTheItemAlone(string path, string[] tags, bool enhanced)
        {
            Plugin.Config.IgnoredFolders.Add("/media/skip/");
            Plugin.Config.IgnoredFolders.Add("C:\\media\\skip");
            var movie = TestHost.Item<Movie>(TestHost.Image(400, 600, 200, 30, 30), path);
            movie.Tags = tags;

            // Enhancer lookup and the enhance call must agree: when nothing claims the item,
            // Enhance returns null.
            Assert.Equal(enhanced, _host.ImageProcessor.GetSupportedEnhancer(movie, ImageType.Primary) != null);
            Assert.Equal(enhanced, await _host.Enhance(movie, ImageType.Primary) != null);
        }

        [Theory]
        [InlineData("/media/folders/a", false)] // the default "Ignore" set of Folder
        [InlineData(null, true)] // no path: never ignored by its image set
        public void IgnoreImageSet_IgnoresItemsWithAPath(string path, bool supported)
        {
            var folder = TestHost.Item<Folder>(TestHost.Image(400, 600, 200, 30, 30), path);

            // Folder's default image set is "Ignore", and it skips only items that have a path.
            Assert.Equal("Ignore", TestHost.Default.GetImageSet(CAItemType.Folder).Name);
            Assert.Equal(supported, _host.ImageProcessor.GetSupportedEnhancer(folder, ImageType.Primary) != null);
        }

        /// <summary>
        /// By default, "HD" maps to "BD". Unlisted types come back unchanged and untranslated
        /// unless "All Other" supplies a fallback. A value of "default" is looked up again when
        /// "default" itself has an entry. "Banner" comes back as "Banner" yet counts as translated,
        /// even with its own entry and a fallback.
        /// </summary>
        [Theory]
        [InlineData("", "HD", "BD", true)] // the default map
        [InlineData("", "Foo", "Foo", false)]
        [InlineData("All Other=DVD", "Foo", "DVD", false)]
        [InlineData("All Other=DVD", "HD", "BD", true)]
        [InlineData("UHD=default;default=MKV", "UHD", "MKV", true)]
        [InlineData("UHD=default", "UHD", "default", true)]
        [InlineData("Banner=BD;All Other=DVD", "Banner", "Banner", true)]
        public void TypeMap_TranslatesFrameTypes(string extra, string type, string expected, bool translated)
        {
            var profile = AddProfile("/media/map");
            // Each ';'-separated "key=value" pair is written over the existing map, so an empty
            // string leaves the default map as it is.
            foreach (var pair in extra.Split(';').Where(p => p.Length > 0).Select(p => p.Split('=')))
            {
                profile.TypeMap[pair[0]] = pair[1];
            }

            Assert.Equal(expected, profile.Translate(type));
            Assert.Equal(translated, profile.IsTranslated(type));
        }

        [Fact]
        public void Configuration_SurvivesTheXmlRoundTrip()
        {
            var profile = AddProfile("/media/kids/");
            profile.ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "OpenCase", Rotation = 10 };
            profile.ImageSets["Specials"] = new ImageSetDef { ImageSetName = "Film" };
            profile.Overlays["3d"] = new OverlayDefinition { Path = "Custom", Position = "Upper Left" };
            profile.Overlays["Mediainfo"].IncludeTypes = new List<string> { "Video", "Aspect" };
            // The map is replaced as a whole, so the read-back must hold exactly these two
            // entries.
            profile.TypeMap = new SerializableDictionary<string, string> { { "HD", "UHD" }, { "All Other", "DVD" } };
            profile.CoverByDefinition = false;
            profile.UseArtAspect = true;
            profile.CustomOverlayPath = "/overlays";
            Plugin.Config.IgnoredFolders.Add("/media/skip");
            _host.Plugin.SaveConfiguration();
            // Dictionaries must be written as key elements in the XML file.
            Assert.Contains("<key>", File.ReadAllText(_host.Plugin.ConfigurationFilePath));

            // A second host rooted two folders above the configuration file's folder reads the
            // file just saved back into Plugin.Config.
            TestHost.Start("NetVips", Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_host.Plugin.ConfigurationFilePath), "..", "..")));

            // Only the cleaned folder key and "default" may exist. Ordinal sorting makes the
            // comparison independent of dictionary order.
            Assert.Equal(new[] { "/media/kids", "default" }, Plugin.Config.Profiles.Keys.OrderBy(k => k, System.StringComparer.Ordinal));
            var read = Plugin.Config.GetProfile("/media/kids/a.mkv");
            Assert.Equal("/media/kids/", read.Directory);
            Assert.Equal(("OpenCase", 10), (read.ImageSets[CAItemType.Movie].ImageSetName, read.ImageSets[CAItemType.Movie].Rotation));
            Assert.Equal("Film", read.ImageSets["Specials"].ImageSetName);
            // The read-back sets are the defaults plus one: Movie replaces a default entry, and
            // "Specials" adds a new one.
            Assert.Equal(TestHost.Default.ImageSets.Count + 1, read.ImageSets.Count);
            Assert.Equal(("Custom", "Upper Left"), (read.Overlays["3d"].Path, read.Overlays["3d"].Position));
            Assert.Equal(new[] { "Video", "Aspect" }, read.Overlays["Mediainfo"].IncludeTypes);
            // Replacing "3d" and editing "Mediainfo" must leave the overlay count at 4, with
            // nothing added or duplicated by the load.
            Assert.Equal(4, read.Overlays.Count);
            Assert.Equal(new Dictionary<string, string> { { "HD", "UHD" }, { "All Other", "DVD" } }, read.TypeMap);
            Assert.False(read.CoverByDefinition);
            Assert.True(read.UseArtAspect);
            Assert.Equal("/overlays", read.CustomOverlayPath);
            // The saved ignored folder must come back exactly once.
            Assert.Equal(new[] { "/media/skip" }, Plugin.Config.IgnoredFolders);
            // GetImageSet must build its set from the saved definition, taking both the name and
            // the rotation.
            Assert.Equal("OpenCase", read.GetImageSet(CAItemType.Movie).Name);
            Assert.Equal(10, read.GetImageSet(CAItemType.Movie).Rotation);
        }
    }
}
