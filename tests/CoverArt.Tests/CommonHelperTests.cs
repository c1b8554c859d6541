/*
 * Checks the public static helpers of CommonHelper with small inputs. It covers mapping server
 * item types to set keys, the corner fractions of the rotation skew, music detection by extension
 * and by folder content, the GameBrowser check against the host's plug-in list, and the random
 * shuffle. The constructor starts a NetVips host before each test because GameBrowserInstalled
 * reads the running ServerEntryPoint's plug-ins.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoverArt;
using CoverArt.Entities;
using MediaBrowser.Common.Plugins;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Job 13: the public helpers in CommonHelper.</summary>
    public class CommonHelperTests
    {
        public CommonHelperTests()
        {
            TestHost.Start("NetVips");
        }

        [Theory]
        [InlineData("MusicArtist", "Person")]
        [InlineData("MusicAlbum", "Album")]
        [InlineData("Audio", "Album")]
        [InlineData("CollectionFolder", "Collection")]
        [InlineData("Movie", "Movie")]
        [InlineData("BoxSet", "BoxSet")]
        public void GetCAItemType_MapsServerTypesToSetKeys(string serverType, string expected)
        {
            // Music artists map to Person, albums and single tracks map to Album, and collection
            // folders map to Collection. Movie and BoxSet keep their names.
            Assert.Equal(expected, CommonHelper.GetCAItemType(serverType));
        }

        [Theory]
        [InlineData(0, 0, 0, 1, 0, 0, 1, 1, 1)]
        [InlineData(10, 0, 0, .85, .05, 0, 1, .85, .95)]
        [InlineData(-10, 0, .05, .85, 0, 0, .95, .85, 1)]
        [InlineData(20, 0, 0, .7, .1, 0, 1, .7, .9)]
        public void GetSkew_ShortensTheFarEdge(int rotation, double tlx, double tly, double trx, double tryy, double blx, double bly, double brx, double bry)
        {
            // Each corner is a fraction of the width or height. At 10 degrees the right edge moves
            // in by 0.15 and shrinks by 0.05 at top and bottom; at 20 degrees these become 0.3 and
            // 0.1. A negative angle shortens the left edge instead.
            var s = CommonHelper.GetSkew(rotation);

            var actual = new[] { s.TLx, s.TLy, s.TRx, s.TRy, s.BLx, s.BLy, s.BRx, s.BRy };
            var expected = new[] { tlx, tly, trx, tryy, blx, bly, brx, bry };
            // Corners are compared to four decimal places. The parameter tryy stands in for the C#
            // keyword try.
            Assert.All(actual.Zip(expected), p => Assert.Equal(p.Second, p.First, 4));
        }

        [Theory]
        [InlineData("/music/a.mp3", true)]
        [InlineData("/music/A.FLAC", true)]
        [InlineData("b.m4a", true)]
        [InlineData("list.wpl", true)]
        [InlineData("/music/cover.jpg", false)]
        [InlineData("/music/film.mkv", false)]
        [InlineData("/music/mp3", false)]
        public void IsMusic_GoesByExtension(string file, bool expected)
        {
            // Matching ignores case (A.FLAC counts) and accepts the wpl playlist extension. It
            // needs a real extension, so a file named mp3 is not music.
            Assert.Equal(expected, CommonHelper.IsMusic(file));
        }

        [Theory]
        [InlineData(new[] { "cover.jpg", "01.flac" }, true)]
        [InlineData(new[] { "cover.jpg", "notes.txt" }, false)]
        [InlineData(new string[0], false)]
        [InlineData(null, false)] // no such folder
        public void IsArtistAlbumFolder_NeedsAMusicFileDirectlyInside(string[] files, bool expected)
        {
            var folder = Path.Combine(TestHost.NewFolder(), "album");
            if (files != null)
            {
                // Every created folder also gets disc1/02.mp3. The false cases therefore show that
                // music one level down does not count.
                Directory.CreateDirectory(Path.Combine(folder, "disc1"));
                File.WriteAllText(Path.Combine(folder, "disc1", "02.mp3"), "");
                foreach (var file in files)
                {
                    File.WriteAllText(Path.Combine(folder, file), "");
                }
            }

            // A folder that was never created must give false rather than throw.
            Assert.Equal(expected, CommonHelper.IsArtistAlbumFolder(folder));
        }

        private sealed class OtherPlugin : IPlugin
        {
            public OtherPlugin(string name) { Name = name; }
            public string Name { get; }
        }

        [Fact]
        public void GameBrowserInstalled_WhenTheHostHasThatPlugin()
        {
            // The first assertion relies on the freshly started host having no plug-in by that
            // name.
            var plugins = ServerEntryPoint.Instance.ApplicationHost.Plugins;
            Assert.False(CommonHelper.GameBrowserInstalled);

            plugins.Add(new OtherPlugin("gamebrowser"));
            // The name check is case-sensitive, so gamebrowser does not count.
            Assert.False(CommonHelper.GameBrowserInstalled);

            plugins.Add(new OtherPlugin("GameBrowser"));
            Assert.True(CommonHelper.GameBrowserInstalled);
        }

        [Fact]
        public void RandomPermutation_ShufflesACopy()
        {
            var input = Enumerable.Range(1, 20).ToList();

            // The test shuffles twenty numbers five times. The chance that all five results come
            // back in their original order is vanishingly small.
            var results = Enumerable.Range(0, 5).Select(_ => CommonHelper.RandomPermutation(input)).ToList();

            // The input list must be left in order, so the shuffle works on a copy.
            Assert.Equal(Enumerable.Range(1, 20), input);
            Assert.All(results, r => Assert.Equal(input, r.OrderBy(i => i)));
            Assert.Contains(results, r => !r.SequenceEqual(input));
            // An empty list gives an empty result rather than failing.
            Assert.Empty(CommonHelper.RandomPermutation(new List<string>()));
        }
    }
}
