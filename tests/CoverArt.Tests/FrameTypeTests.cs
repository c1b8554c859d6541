/*
 * Asks both renderers' enhancers which frame type GetFrameType picks for an item under a profile,
 * and requires them to agree. Two probe subclasses expose the protected method; their image hook
 * returns null because nothing is rendered. The cases follow the rule order marked in the data:
 * display media type first, then container, then video resolution when covering by definition,
 * then codec, then file extension, and "default" when nothing matches.
 */
using System.Threading.Tasks;
using CoverArt.Entities;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Job 5: the frame type of an item (GetFrameType), asked of both renderers.</summary>
    public class FrameTypeTests
    {
        private sealed class NetVipsProbe : CoverArt.NetVips.CoverArtBaseEnhancer
        {
            public NetVipsProbe() : base(null) { }
            protected override NetVips.Image EnhanceImageAsyncInternal(BaseItem item, NetVips.Image originalImage, ImageType imageType, int imageIndex) => null;
            public string FrameType(BaseItem item, ProfileDefinition profile) => GetFrameType(item, profile);
        }

        private sealed class SkiaProbe : CoverArt.Skia.CoverArtBaseEnhancer
        {
            public SkiaProbe() : base(null) { }
            protected override SkiaSharp.SKBitmap EnhanceImageAsyncInternal(BaseItem item, SkiaSharp.SKBitmap originalImage, ImageType imageType, int imageIndex) => null;
            public string FrameType(BaseItem item, ProfileDefinition profile) => GetFrameType(item, profile);
        }

        public FrameTypeTests()
        {
            TestHost.Start("NetVips");
        }

        /// <summary>
        /// Every expectation is checked against NetVips and then Skia, so a rule that differs
        /// between the renderers fails here.
        /// </summary>
        private static void AssertFrameType(string expected, BaseItem item, ProfileDefinition profile)
        {
            Assert.Equal(expected, new NetVipsProbe().FrameType(item, profile));
            Assert.Equal(expected, new SkiaProbe().FrameType(item, profile));
        }

        /// <summary>
        /// The columns are display media type, container, codec, width (0 for none), path,
        /// CoverByDefinition and the expected frame type. For example, a Remote display type beats
        /// the bluray container, and UHD stays UHD though the stream is only 720 wide. BlurayIso
        /// gives BD where BluRay gives HD under CoverByDefinition.
        /// </summary>
        [Theory]
        // display media type wins, CoverByDefinition turns disc types into definitions
        [InlineData("Blu-ray", null, null, 0, null, false, "BD")]
        [InlineData("blu-ray", null, null, 0, null, true, "HD")]
        [InlineData("DVD", null, null, 0, null, false, "DVD")]
        [InlineData("DVD", null, null, 0, null, true, "SD")]
        [InlineData("UHD", null, "h264", 720, null, true, "UHD")]
        [InlineData("HD-DVD", null, null, 0, null, false, "HDDVD")]
        [InlineData("HD-DVD", null, null, 0, null, true, "HD")]
        [InlineData("Remote", "bluray", null, 0, null, false, "Remote")]
        [InlineData("Video", null, "hevc", 0, null, false, "HEVC")]
        // container
        [InlineData(null, "bluray", "h264", 0, null, false, "BD")]
        [InlineData(null, "BluRay", "h264", 3840, null, true, "HD")]
        [InlineData(null, "dvd", null, 0, null, false, "DVD")]
        [InlineData(null, "dvd", null, 0, null, true, "SD")]
        [InlineData(null, "BlurayIso", "h264", 3840, null, true, "BD")]
        [InlineData(null, "DvdIso", "h264", 0, null, false, "DVD")]
        // resolution, with CoverByDefinition
        [InlineData(null, null, "h264", 3840, null, true, "UHD")]
        [InlineData(null, null, "h264", 1920, null, true, "HD")]
        [InlineData(null, null, "h264", 720, null, true, "SD")]
        // codec prefix
        [InlineData(null, null, "h264", 1920, null, false, "H264")]
        [InlineData(null, null, "hevc", 0, null, false, "HEVC")]
        [InlineData(null, null, "mpeg2video", 0, null, false, "MPEG")]
        [InlineData(null, null, "vc-1", 0, null, false, "BD")]
        [InlineData(null, null, "xvid", 0, null, false, "XVID")]
        [InlineData(null, null, "DivX", 0, null, false, "DIVX")]
        // extension, or "default"
        [InlineData(null, null, "theora", 0, "/m/film.mkv", false, "MKV")]
        [InlineData(null, null, "theora", 0, null, false, "default")]
        [InlineData(null, null, "theora", 0, "/m/film", false, "default")]
        [InlineData(null, null, null, 0, null, true, "default")]
        public void Video_FrameTypeRules(string display, string container, string codec, int width, string path, bool coverByDefinition, string expected)
        {
            // When codec is null the movie has no video stream, so only display type, container
            // and path can decide.
            var movie = new Movie { DisplayMediaType = display, Container = container, Path = path };
            if (codec != null)
            {
                // A width of 0 leaves the stream width unset rather than zero.
                movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = codec, Width = width > 0 ? width : (int?)null });
            }

            AssertFrameType(expected, movie, new ProfileDefinition { CoverByDefinition = coverByDefinition });
        }

        [Fact]
        public void Video_CodecTagWinsOverCodec()
        {
            var movie = new Movie();
            // The CodecTag XVID decides the frame type, not the mpeg4 codec.
            movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "mpeg4", CodecTag = "XVID" });

            AssertFrameType("XVID", movie, new ProfileDefinition { CoverByDefinition = false });
        }

        [Fact]
        public void Video_ItemSizeGivesTheDefinitionWithoutStreams()
        {
            // With no streams, the item's own 1280x720 size gives HD. A default ProfileDefinition
            // is expected to name the definition.
            AssertFrameType("HD", new Movie { Width = 1280, Height = 720 }, new ProfileDefinition());
        }

        [Fact]
        public void Video_TheWidestVersionGivesTheDefinition()
        {
            var movie = new Movie();
            movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "h264", Width = 720 });
            var uhd = new Video();
            uhd.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "hevc", Width = 3840 });
            // The alternate version is 3840 wide, so it decides the definition. With
            // CoverByDefinition off the frame is HEVC, which is that version's codec rather than
            // the movie's own h264.
            movie.AlternateVersions.Add(uhd);

            AssertFrameType("UHD", movie, new ProfileDefinition());
            AssertFrameType("HEVC", movie, new ProfileDefinition { CoverByDefinition = false });
        }

        [Fact]
        public void Video_UseContainerTypeSkipsCodecAndResolution()
        {
            var movie = new Movie { Path = "/m/film.mkv" };
            movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "h264", Width = 1920 });

            // UseContainerType gives MKV from the extension, though the 1920-wide h264 stream
            // would otherwise pick a definition or codec.
            AssertFrameType("MKV", movie, new ProfileDefinition { UseContainerType = true });
        }

        /// <summary>
        /// SnesGame gives SNES, but an unknown FooGame or no display type falls back to Game. Disc
        /// display types map as they do for videos, but Remote gives default here, unlike a movie.
        /// </summary>
        [Theory]
        [InlineData("Game", "SnesGame", "SNES")]
        [InlineData("Game", "FooGame", "Game")]
        [InlineData("Game", null, "Game")]
        [InlineData("Series", "Blu-ray", "BD")]
        [InlineData("Series", "DVD", "DVD")]
        [InlineData("Folder", "UHD", "UHD")]
        [InlineData("Series", "Remote", "default")]
        [InlineData("Series", null, "default")]
        public void OtherItems_FrameTypeRules(string itemType, string display, string expected)
        {
            // Only the display media type is set on the created item, so it alone decides.
            var item = ExampleHost.CreateItem(itemType);
            item.DisplayMediaType = display;

            AssertFrameType(expected, item, new ProfileDefinition());
        }

        [Fact]
        public void NoItem_IsDefault()
        {
            // A null item with a null profile must be accepted and give default.
            AssertFrameType("default", null, null);
        }
    }
}
