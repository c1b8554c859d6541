/*
 * Drives the plug-in's API service through ExampleHost.Get with ImageRequest objects, the way the
 * host's router would, and checks the files it returns by extension, size and sampled pixels. A
 * preview request renders the sample art for an item type under a profile. A resource request
 * serves a bundled image by name, and any other image type must fail. Each test starts its own
 * host with the named renderer, so NetVips and Skia run the same cases and must agree.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.API;
using CoverArt.Configuration;
using CoverArt.Entities;
using Xunit;
using static CoverArtTests.TestHost;

namespace CoverArtTests
{
    /// <summary>Job 12: the API service as the host's router calls it.</summary>
    public class ApiTests
    {
        /// <summary>
        /// Builds a preview request. The profile is a profile key: "default" unless a test passes a
        /// directory path.
        /// </summary>
        private static Task<string> Preview(ExampleHost host, string itemType, bool overlays, string profile = "default")
        {
            return host.Get(new ImageRequest { ImageType = "preview", ItemType = itemType, ProfileName = profile, Overlays = overlays });
        }

        /// <summary>Default profile: the sample art in the item type's set, or as it is where the set is "Ignore".</summary>
        [Theory]
        [InlineData("NetVips", "Movie", 650, 900)] // MetroCase
        [InlineData("Skia", "Movie", 650, 900)]
        [InlineData("NetVips", "Series", 650, 900)]
        [InlineData("Skia", "Series", 650, 900)]
        [InlineData("NetVips", "Season", 650, 900)]
        [InlineData("Skia", "Season", 650, 900)]
        [InlineData("NetVips", "Specials", 650, 900)] // the Season set
        [InlineData("Skia", "Specials", 650, 900)]
        [InlineData("NetVips", "Episode", 731, 440)] // TV, widened to the 16:9 sample
        [InlineData("Skia", "Episode", 731, 440)]
        [InlineData("NetVips", "Game", 560, 720)] // ClearCase
        [InlineData("Skia", "Game", 560, 720)]
        [InlineData("NetVips", "Album", 560, 500)] // CD
        [InlineData("Skia", "Album", 560, 500)]
        [InlineData("NetVips", "BoxSet", 650, 900)] // MetroCaseCDs with three sample children
        [InlineData("Skia", "BoxSet", 650, 900)]
        [InlineData("NetVips", "Boxset", 650, 900)] // not a set key: the Movie set
        [InlineData("Skia", "Boxset", 650, 900)]
        [InlineData("NetVips", "Person", 600, 900)] // Ignore: the sample itself
        [InlineData("Skia", "Person", 600, 900)]
        [InlineData("NetVips", "Thumb", 960, 540)]
        [InlineData("Skia", "Thumb", 960, 540)]
        [InlineData("NetVips", "Folder", 600, 900)]
        [InlineData("Skia", "Folder", 600, 900)]
        [InlineData("NetVips", "Collection", 600, 900)]
        [InlineData("Skia", "Collection", 600, 900)]
        public async Task Preview_OfEachItemType(string renderer, string itemType, int width, int height)
        {
            var host = Start(renderer);

            var path = await Preview(host, itemType, false);

            // A preview is expected as a PNG file for every item type.
            Assert.Equal(".png", Path.GetExtension(path));
            // The size is that of the set's frame, or of the sample itself for an Ignore set. For
            // example, the MetroCase set gives 650x900 and Person gives the 600x900 sample.
            Assert.Equal((width, height), SizeOf(path));
        }

        /// <summary>An added profile's own sets and overlays; the samples carry a VC-1 stream and an eng subtitle.</summary>
        [Theory]
        [InlineData("NetVips", "Movie")]
        [InlineData("Skia", "Movie")]
        [InlineData("NetVips", "Specials")]
        [InlineData("Skia", "Specials")]
        public async Task Preview_OfAnAddedProfile_WithAndWithoutOverlays(string renderer, string itemType)
        {
            var host = Start(renderer);
            // The profile's badge folder is a fresh folder, so only the two badges written below
            // exist in it.
            var profile = new ProfileDefinition { Directory = "/media/kids/", CustomOverlayPath = Path.Combine(NewFolder(), "overlays") };
            profile.ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "Diamond" }; // 524x720
            profile.ImageSets[CAItemType.Season] = new ImageSetDef { ImageSetName = "Diamond" };
            // Every overlay of the new profile reads from the custom folder and is drawn in the
            // upper left, so whichever badge is found lands at the same point.
            foreach (var overlay in profile.Overlays.Values)
            {
                overlay.Path = "Custom";
                overlay.Position = "Upper Left";
            }
            // The profile is stored under the cleaned directory, which is the key both request
            // spellings below must resolve to.
            Plugin.Config.Profiles[PluginConfiguration.CleanPath(profile.Directory)] = profile;
            foreach (var badge in new[] { "codec_vc1", "specials" })
            {
                // codec_vc1 serves the Movie sample and specials serves the Specials one. Any
                // other badge name the plug-in picks has no file here.
                WriteImage(Path.Combine(profile.CustomOverlayPath, badge + ".png"), 100, 90, Green[0], Green[1], Green[2], 255);
            }

            // Backslashes with a trailing separator, and forward slashes without one, must both
            // find the profile.
            var plain = await Preview(host, itemType, false, "\\media\\kids\\");
            var badged = await Preview(host, itemType, true, "/media/kids");

            // Both renders take the Diamond frame's 524x720 size, so overlays do not change the
            // canvas.
            Assert.Equal((524, 720), SizeOf(plain));
            Assert.Equal((524, 720), SizeOf(badged));
            // The badge's top left sits at the 5% margin, (26, 36). A point 20 pixels further in
            // is inside the badge.
            AssertColour(Green, Pixel(badged, 26 + 20, 36 + 20)); // 5% margins of 524x720
            // Without overlays, that same point must not be the badge's green.
            Assert.NotEqual(Green, Pixel(plain, 26 + 20, 36 + 20));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task Resource_IsServedAsPng(string renderer)
        {
            var host = Start(renderer);

            // A resource request names a bundled image by Path rather than by item type.
            var path = await host.Get(new ImageRequest { ImageType = "resource", Path = "mframe" });

            Assert.Equal((650, 900), SizeOf(path));
            // The served file is expected to be a separate file, not the extracted resource file
            // itself.
            Assert.NotEqual(Plugin.Instance.GetExtractedResourceFilePath("mframe"), path);
        }

        [Theory]
        [InlineData("NetVips", "thumbnail")]
        [InlineData("Skia", "thumbnail")]
        [InlineData("NetVips", null)]
        [InlineData("Skia", null)]
        public async Task UnknownRequestType_IsAnArgumentError(string renderer, string imageType)
        {
            var host = Start(renderer);

            // Both an unknown image type and a null one are rejected with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => host.Get(new ImageRequest { ImageType = imageType, Path = "mframe" }));
        }
    }
}
