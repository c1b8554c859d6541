/*
 * Renders items through the host's enhancer and checks badge choice and placement by sampling
 * pixels. Each case writes an opaque green badge, either custom or over an extracted resource,
 * under the name the plug-in should pick. It then renders a red 400x600 poster into the 650x900
 * MetroCase and samples a point where that overlay's badge lands, often against a second render
 * without the badge. The HDR badge names are also checked directly through MediaInfoTester's chain
 * of testers.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.Entities;
using CoverArt.Testers;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using Xunit;
using static CoverArtTests.TestHost;

namespace CoverArtTests
{
    /// <summary>
    /// Job 10: badges. The shipped badges are transparent placeholders, so each test writes one
    /// opaque green badge under the exact name the plug-in should choose and looks for it where
    /// its overlay lands on the 650x900 MetroCase (a 100x90 badge scaled by 900/800, 5% margins).
    /// </summary>
    public class OverlayTests
    {
        /// <summary>
        /// These are points inside each corner's badge. The 100x90 badge becomes about 112x101, and
        /// with margins of 32 and 45 the upper right badge spans 506..618 by 45..146. The lower
        /// badges span rows 754..855 and the left ones columns 32..144.
        /// </summary>
        private static readonly Dictionary<string, (int X, int Y)> BadgeCentre = new Dictionary<string, (int, int)>
        {
            { "Upper Right", (540, 80) }, { "Lower Right", (540, 800) }, { "Lower Left", (80, 800) }, { "Upper Left", (80, 80) },
        };

        [Theory]
        [InlineData(ExtendedVideoTypes.DolbyVision, "hdr_dolbyvision")]
        [InlineData(ExtendedVideoTypes.Hdr10Plus, "hdr_hdr10plus")]
        [InlineData(ExtendedVideoTypes.Hdr10, "hdr_hdr")]
        [InlineData(ExtendedVideoTypes.HyperLogGamma, "hdr_hdr")]
        [InlineData(ExtendedVideoTypes.None, null)]
        public void MediaInfoTester_NamesTheHdrBadge(ExtendedVideoTypes type, string expected)
        {
            var stream = new MediaStream { Type = MediaStreamType.Video, ExtendedVideoType = type };

            // The testers are tried from the most specific kind down. HyperLogGamma shares the
            // plain HDR badge, and None matches no tester, leaving null.
            var name = MediaInfoTester.TestDolbyVision(stream, "/o") ?? MediaInfoTester.TestHdr10Plus(stream, "/o") ?? MediaInfoTester.TestHdr(stream, "/o");

            // A tester returns the badge path combined with the given overlay folder, not just the
            // badge name.
            Assert.Equal(expected == null ? null : Path.Combine("/o", expected), name);
        }

        /// <summary>A movie (or a season for "specials") carrying what the case names.</summary>
        private static BaseItem ItemFor(string setup)
        {
            // Season number 0 is the specials season.
            if (setup == "specials")
            {
                return new Season { IndexNumber = 0 }.With(Poster(400, 600, Red));
            }
            var movie = new Movie().With(Poster(400, 600, Red));
            var streams = movie.MediaStreams;
            // Any other setup, such as "no streams", leaves a movie with its poster and no streams
            // or size.
            switch (setup)
            {
                case "h264": streams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "h264" }); break;
                case "VC-1": streams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "VC-1" }); break;
                case "hdr10+": streams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "hevc", ExtendedVideoType = ExtendedVideoTypes.Hdr10Plus }); break;
                case "1920 wide": movie.Width = 1920; movie.Height = 800; break;
                case "3840 wide": movie.Width = 3840; break;
                case "1280 wide": movie.Width = 1280; break;
                case "DTS-HD MA": streams.Add(new MediaStream { Type = MediaStreamType.Audio, Codec = "DTS-HD MA" }); break;
                case "eng audio": streams.Add(new MediaStream { Type = MediaStreamType.Audio, Codec = "ac3", Language = "eng" }); break;
                case "2.35:1": streams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "h264", AspectRatio = "2.35:1" }); break;
                case "16:9": streams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "h264", AspectRatio = "16:9" }); break;
                case "eng subtitle": streams.Add(new MediaStream { Type = MediaStreamType.Subtitle, Language = "eng" }); break;
                // The internal fre subtitle is listed first and the external ger one second. The
                // expected badge is subt_ger, so the external subtitle is chosen.
                case "external subtitle first":
                    streams.Add(new MediaStream { Type = MediaStreamType.Subtitle, Language = "fre" });
                    streams.Add(new MediaStream { Type = MediaStreamType.Subtitle, Language = "ger", IsExternal = true });
                    break;
                case "3d": movie.Video3DFormat = Video3DFormat.HalfSideBySide; break;
            }
            return movie;
        }

        private static void AllOverlays(string path)
        {
            // Sets every overlay of the default profile to the same source, such as Custom or
            // None.
            foreach (var overlay in Default.Overlays.Values)
            {
                overlay.Path = path;
            }
        }

        [Theory]
        [InlineData("NetVips", "VC-1", "codec_vc1", "Upper Right")]
        [InlineData("Skia", "VC-1", "codec_vc1", "Upper Right")]
        [InlineData("NetVips", "hdr10+", "hdr_hdr10plus", "Upper Right")]
        [InlineData("Skia", "hdr10+", "hdr_hdr10plus", "Upper Right")]
        [InlineData("NetVips", "1920 wide", "hdtype_1080", "Upper Right")]
        [InlineData("Skia", "1920 wide", "hdtype_1080", "Upper Right")]
        [InlineData("NetVips", "3840 wide", "hdtype_UHD", "Upper Right")]
        [InlineData("Skia", "1280 wide", "hdtype_720", "Upper Right")]
        [InlineData("NetVips", "DTS-HD MA", "codec_dts_hd_ma", "Upper Right")]
        [InlineData("Skia", "DTS-HD MA", "codec_dts_hd_ma", "Upper Right")]
        [InlineData("NetVips", "eng audio", "audio_lang_eng", "Upper Right")]
        [InlineData("Skia", "eng audio", "audio_lang_eng", "Upper Right")]
        [InlineData("NetVips", "2.35:1", "aspect_235", "Upper Right")]
        [InlineData("Skia", "2.35:1", "aspect_235", "Upper Right")]
        [InlineData("NetVips", "16:9", "aspect_185", "Upper Right")]
        [InlineData("Skia", "16:9", "aspect_185", "Upper Right")]
        [InlineData("NetVips", "eng subtitle", "subt_eng", "Lower Left")]
        [InlineData("Skia", "eng subtitle", "subt_eng", "Lower Left")]
        [InlineData("NetVips", "external subtitle first", "subt_ger", "Lower Left")]
        [InlineData("Skia", "external subtitle first", "subt_ger", "Lower Left")]
        [InlineData("NetVips", "3d", "3d", "Lower Right")]
        [InlineData("Skia", "3d", "3d", "Lower Right")]
        [InlineData("NetVips", "specials", "specials", "Upper Left")]
        [InlineData("Skia", "specials", "specials", "Upper Left")]
        public async Task CustomBadge_OfTheChosenName_IsDrawnAtItsOverlaysPosition(string renderer, string setup, string badge, string position)
        {
            var host = Start(renderer);
            AllOverlays("Custom");
            // The fresh folder holds only the one badge, so finding green proves the plug-in chose
            // exactly that name.
            Default.CustomOverlayPath = Path.Combine(NewFolder(), "overlays");
            WriteImage(Path.Combine(Default.CustomOverlayPath, badge + ".png"), 100, 90, Green[0], Green[1], Green[2], 255);
            var item = ItemFor(setup);

            var output = await host.Enhance(item, ImageType.Primary);
            // For the second render, the Mediainfo include list is emptied and every overlay is
            // switched off, so it shows the poster without badges.
            Default.Overlays["Mediainfo"].IncludeTypes.Clear();
            AllOverlays("None");
            var plain = await host.Enhance(ItemFor(setup), ImageType.Primary);

            var (x, y) = BadgeCentre[position];
            // The badge must show green at its overlay's corner, and the plain render must show
            // the red poster at the same point.
            AssertColour(Green, Pixel(output, x, y));
            AssertColour(Red, Pixel(plain, x, y));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task Badges_AreScaledToTheImage(string renderer)
        {
            var host = Start(renderer);
            // Only the Mediainfo overlay reads custom badges here; the other overlays keep their
            // defaults.
            Default.Overlays["Mediainfo"].Path = "Custom";
            Default.CustomOverlayPath = Path.Combine(NewFolder(), "overlays");
            WriteImage(Path.Combine(Default.CustomOverlayPath, "codec_h264.png"), 100, 90, Green[0], Green[1], Green[2], 255);

            // The point sampled below, 612,140, lies inside the scaled badge. An unscaled 100x90
            // badge at the same margin would end at row 135, so it would not cover that point.
            var output = await host.Enhance(ItemFor("h264"), ImageType.Primary);

            // 650 - (112 + 32) = 506 .. 618 by 45 .. 146
            AssertColour(Green, Pixel(output, 612, 140));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task BareOverlayPath_UsesTheExtractedResourceOfThatName(string renderer)
        {
            var host = Start(renderer);
            // With the Default path, Mediainfo reads the extracted resource named after the badge.
            Default.Overlays["Mediainfo"].Path = "Default";
            Default.Overlays["3d"].Path = "3D"; // the 3d overlay's path names its resource
            // The extracted resources are overwritten with green, so the transparent shipped
            // badges become visible.
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("codec_h264"), 100, 90, Green[0], Green[1], Green[2], 255);
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("3d"), 100, 90, Green[0], Green[1], Green[2], 255);
            var movie = ItemFor("h264");
            ((Video)movie).Video3DFormat = Video3DFormat.MVC;

            // The MVC 3D format on the movie calls for the 3d badge in the lower right, beside the
            // codec badge in the upper right.
            var output = await host.Enhance(movie, ImageType.Primary);

            AssertColour(Green, Pixel(output, BadgeCentre["Upper Right"].X, BadgeCentre["Upper Right"].Y));
            AssertColour(Green, Pixel(output, BadgeCentre["Lower Right"].X, BadgeCentre["Lower Right"].Y));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task InternalSubtitleBadge_DrawsTheLanguage(string renderer)
        {
            var host = Start(renderer);
            // With the Internal path, the subtitle language is drawn rather than a badge file
            // being loaded.
            Default.Overlays["Subtitles"].Path = "Internal";

            var output = await host.Enhance(ItemFor("eng subtitle"), ImageType.Primary);
            // "no streams" matches no setup case, giving the same poster without subtitles as a
            // baseline.
            var withoutSubtitles = await host.Enhance(ItemFor("no streams"), ImageType.Primary);

            // The render must differ from the baseline in the lower left area and match it across
            // the right part of the image. This shows the language is drawn only in its corner.
            Assert.True(Differs(output, withoutSubtitles, 0, 700, 200, 200));
            Assert.False(Differs(output, withoutSubtitles, 200, 0, 450, 900));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task MultiVersionBadge_MarksAMovieWithAnotherVersion(string renderer)
        {
            var host = Start(renderer);
            // The multi-version badge comes from the extracted resource multi_ver, with no overlay
            // path changed.
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("multi_ver"), 80, 80, Green[0], Green[1], Green[2], 255);
            var twoVersions = new Movie { Path = "/m/a.mkv" }.With(Poster(400, 600, Red));
            // A second version with its own path is what makes this movie carry the badge.
            twoVersions.AlternateVersions.Add(new Video { Path = "/m/a.4k.mkv" });

            var output = await host.Enhance(twoVersions, ImageType.Primary);
            var single = await host.Enhance(new Movie { Path = "/m/b.mkv" }.With(Poster(400, 600, Red)), ImageType.Primary);

            AssertColour(Green, Pixel(output, 610, 50)); // near the top right corner, above the slot
            // Clear is a transparent pixel. Without another version, nothing is drawn at that
            // point.
            AssertColour(Clear, Pixel(single, 610, 50));
        }
    }
}
