/*
 * Runs whole enhancements through the test host with each renderer, NetVips and Skia, and checks
 * the output against each frame's known geometry. That geometry is the canvas size plus the slot
 * rectangle (x, y, width, height) where the art goes. Each test starts a host, may pick an image
 * set with UseSet, gives an item a generated solid-colour poster, and calls Enhance. It then reads
 * the result with SizeOf, Pixel and AssertColour. Sample points are usually the slot origin plus
 * half the slot's size, so they land in the middle of the drawn art.
 */
using System.IO;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.Entities;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Entities.Audio;
using MediaBrowser.Model.Entities;
using Xunit;
using static CoverArtTests.TestHost;

namespace CoverArtTests
{
    /// <summary>Jobs 5 to 8 and 11: each item kind drawn into its frame, through the host pipeline.</summary>
    public class RenderTests
    {
        [Theory]
        [InlineData("NetVips", ".png")]
        [InlineData("Skia", ".png")]
        [InlineData("NetVips", ".jpg")]
        [InlineData("Skia", ".jpg")]
        public async Task Movie_PortraitArtGoesIntoTheMovieFrame(string renderer, string format)
        {
            var host = Start(renderer);
            // The generated poster is re-encoded through NetVips under the requested extension, so
            // the same art is tested as both PNG and JPEG input.
            var poster = Path.ChangeExtension(Path.Combine(NewFolder(), "poster"), format);
            using (var image = NetVips.Image.NewFromFile(Poster(400, 600, Red)))
            {
                image.WriteToFile(poster);
            }

            var output = await host.Enhance(Item<Movie>(poster), ImageType.Primary);

            Assert.Equal((650, 900), SizeOf(output)); // mframe; slot 3,65,641,829
            // With integer division, the slot centre is (3 + 320, 65 + 414) = (323, 479). Pixel
            // (1, 1) lies outside the slot and must stay transparent.
            AssertColour(Red, Pixel(output, 3 + 641 / 2, 65 + 829 / 2));
            AssertColour(Clear, Pixel(output, 1, 1));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task Movie_LandscapeArtGoesIntoTheThumbFrame(string renderer)
        {
            var host = Start(renderer);
            UseSet(CAItemType.Thumb, "Film"); // Film.png 680x420, slot 95,32,553,348

            // 800x450 art is landscape, so this Video's primary image must go into the thumb set's
            // frame rather than a poster frame.
            var output = await host.Enhance(Item<Video>(Poster(800, 450, Red)), ImageType.Primary);

            var size = SizeOf(output);
            Assert.Equal(420, size.Height);
            Assert.InRange(size.Width, 755, 765); // the frame widened to the art's aspect
            // The offset 309 is half the widened slot: the 348 slot height times the art aspect
            // 800/450 gives about 618.
            AssertColour(Red, Pixel(output, 106 + 309, 32 + 174));
        }

        /// <summary>
        /// Frames are transparent placeholders, so the frame a kind of item gets is made visible by
        /// painting that one ClearCase frame resource opaque blue (ClearCase draws its frame on top).
        /// </summary>
        [Theory]
        [InlineData("NetVips", "Series", null, "cc_series")]
        [InlineData("Skia", "Series", null, "cc_series")]
        [InlineData("NetVips", "Season", "1", "cc_season")]
        [InlineData("Skia", "Season", "1", "cc_season")]
        [InlineData("NetVips", "Season", "0", "cc_specials")]
        [InlineData("Skia", "Season", "0", "cc_specials")]
        [InlineData("NetVips", "Trailer", null, "cc_trailer")]
        [InlineData("Skia", "Trailer", null, "cc_trailer")]
        [InlineData("NetVips", "Game", "SnesGame", "cc_sneslogo")]
        [InlineData("Skia", "Game", "SnesGame", "cc_sneslogo")]
        [InlineData("NetVips", "Game", "FooGame", "cc_gamelogo")]
        [InlineData("Skia", "Game", "FooGame", "cc_gamelogo")]
        [InlineData("NetVips", "Movie", "Blu-ray", "cc_bdlogo")]
        [InlineData("Skia", "Movie", "Blu-ray", "cc_bdlogo")]
        public async Task EachKindOfItemGetsItsFrame(string renderer, string itemType, string detail, string frameResource)
        {
            var host = Start(renderer);
            // Every listed type uses ClearCase, so the only thing that differs between cases is
            // which frame resource gets drawn.
            foreach (var type in new[] { CAItemType.Movie, CAItemType.Series, CAItemType.Season, CAItemType.Trailer, CAItemType.Game })
            {
                UseSet(type, "ClearCase"); // 560x720, slot 75,25,470,668
            }
            // Only the resource expected for this item is painted opaque blue. If any other
            // resource were drawn, the slot centre (310, 359) would show the red poster instead.
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath(frameResource), 560, 720, Blue[0], Blue[1], Blue[2], 255);
            var item = ExampleHost.CreateItem(itemType);
            item.SetImagePath(ImageType.Primary, Poster(400, 600, Red));
            // For a Season, the detail is its index number, where 0 means specials. For other
            // kinds it becomes DisplayMediaType: "SnesGame" and "FooGame" pick different game
            // frames, and "Blu-ray" picks the bd frame.
            if (item is Season season)
            {
                season.IndexNumber = int.Parse(detail);
            }
            else
            {
                item.DisplayMediaType = detail;
            }

            var output = await host.Enhance(item, ImageType.Primary);

            Assert.Equal((560, 720), SizeOf(output));
            AssertColour(Blue, Pixel(output, 75 + 235, 25 + 334));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task Season_NumberIsDrawnOnTheMetroCase_ButNotOnSpecials(string renderer)
        {
            var host = Start(renderer);
            var poster = Poster(400, 600, Red);

            var first = await host.Enhance(new Season { IndexNumber = 1 }.With(poster), ImageType.Primary);
            var second = await host.Enhance(new Season { IndexNumber = 2 }.With(poster), ImageType.Primary);
            var specials = await host.Enhance(new Season { IndexNumber = 0 }.With(poster), ImageType.Primary);

            // Seasons 1 and 2 must render differently across the whole 650x900 canvas, and so must
            // specials (index 0).
            Assert.True(Differs(first, second, 0, 0, 650, 900));
            Assert.True(Differs(first, specials, 0, 0, 650, 900));
        }

        /// <summary>MetroCase draws its frame under the poster, so its labels must lie in the band above the slot (y 0..65).</summary>
        [Theory]
        [InlineData("Skia", "Series")]
        [InlineData("Skia", "Season")]
        public async Task MetroCaseLabels_ShowAboveThePoster(string renderer, string itemType)
        {
            var host = Start(renderer);
            var item = ExampleHost.CreateItem(itemType).With(Poster(400, 600, Red));

            var output = await host.Enhance(item, ImageType.Primary);

            // Only the band above the slot is scanned, y 0 to 63. An alpha above 128 there means
            // something opaque was drawn outside the poster.
            Assert.True(MaxAlpha(output, 0, 0, 650, 64) > 128);
        }

        /// <summary>
        /// In each row, x and y are the slot origin plus half the slot size, for example 28 + 340
        /// and 29 + 191 for the TV frame.
        /// </summary>
        [Theory]
        [InlineData("NetVips", "Episode", 960, 540, 720, 440, 28 + 340, 29 + 191)] // TV: TVMB 720x440, slot 28,29,669,383, widened to the art
        [InlineData("Skia", "Episode", 960, 540, 720, 440, 28 + 340, 29 + 191)]
        [InlineData("NetVips", "MusicAlbum", 600, 600, 560, 500, 70 + 235, 15 + 232)] // CD: CD.png 560x500, slot 70,15,470,465
        [InlineData("Skia", "Audio", 600, 600, 560, 500, 70 + 235, 15 + 232)]
        [InlineData("NetVips", "Folder", 400, 600, 600, 900, 15 + 255, 85 + 330)] // Case: Case.png 600x900, slot 15,85,511,661
        [InlineData("Skia", "Genre", 400, 600, 600, 900, 15 + 255, 85 + 330)]
        [InlineData("NetVips", "CollectionFolder", 400, 600, 524, 720, 26 + 236, 25 + 332)] // Diamond: 524x720, slot 26,25,472,665
        [InlineData("Skia", "UserView", 400, 600, 524, 720, 26 + 236, 25 + 332)]
        public async Task ItemKinds_AreDrawnIntoTheirSetsFrame(string renderer, string itemType, int artWidth, int artHeight, int frameWidth, int frameHeight, int x, int y)
        {
            var host = Start(renderer);
            // Folder and Collection are switched to Case and Diamond. The other kinds keep their
            // default sets.
            UseSet(CAItemType.Folder, "Case");
            UseSet(CAItemType.Collection, "Diamond");
            var item = ExampleHost.CreateItem(itemType);
            // Every kind gets a path. With Folder now using Case, the default Ignore set, which
            // skips items with a path, no longer applies.
            item.Path = "/media/" + itemType;
            item.SetImagePath(ImageType.Primary, Poster(artWidth, artHeight, Red));

            var output = await host.Enhance(item, ImageType.Primary);

            var size = SizeOf(output);
            Assert.Equal(frameHeight, size.Height);
            // The width may grow by up to 10% when the frame widens to fit the art, for example
            // 960x540 episode art in the 720x440 frame.
            Assert.InRange(size.Width, frameWidth, frameWidth * 1.1);
            AssertColour(Red, Pixel(output, x, y));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task ThumbImage_IsDrawnIntoTheThumbSet(string renderer)
        {
            var host = Start(renderer);
            UseSet(CAItemType.Thumb, "ClearCaseThumb"); // 720x560, slot 31,75,668,470, rounded corners

            // A Series thumb image at "/tv/show" must be claimed by the thumb set, whatever the
            // item kind.
            var output = await host.Enhance(Item<Series>(Poster(800, 450, Red), "/tv/show", ImageType.Thumb), ImageType.Thumb);

            var size = SizeOf(output);
            Assert.Equal(560, size.Height);
            Assert.InRange(size.Width, 890, 910); // widened to 16:9
            AssertColour(Red, Pixel(output, 38 + 417, 75 + 235));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task BannerImage_IsDrawnIntoTheBannerSlot(string renderer)
        {
            var host = Start(renderer);

            // The 758x140 art matches the banner position exactly, so the canvas stays at 800x150.
            var output = await host.Enhance(Item<Movie>(Poster(758, 140, Red), "/m/a.mkv", ImageType.Banner), ImageType.Banner);

            Assert.Equal((800, 150), SizeOf(output)); // DiamondBanner; BannerPosition 38,5,758,140
            AssertColour(Red, Pixel(output, 38 + 379, 5 + 70));
            // (10, 75) lies left of the slot's x of 38, so it must stay transparent.
            AssertColour(Clear, Pixel(output, 10, 75));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task Rotation_TurnsTheImageAwayAndClearsItsCorners(string renderer)
        {
            var host = Start(renderer);
            // Only items under "/turned" get Rotation 10. The default profile also uses Plain, so
            // the two outputs differ only by rotation.
            Plugin.Config.Profiles["/turned"] = new ProfileDefinition { Directory = "/turned" };
            Plugin.Config.Profiles["/turned"].ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "Plain", Rotation = 10 };
            UseSet(CAItemType.Movie, "Plain");
            var poster = Poster(400, 600, Red);

            var flat = await host.Enhance(Item<Movie>(poster, "/flat/a.mkv"), ImageType.Primary);
            var turned = await host.Enhance(Item<Movie>(poster, "/turned/a.mkv"), ImageType.Primary);

            // GetSkew(10): the right edge moves in to 85% of the width and shrinks to 5%..95% of the height.
            AssertColour(Red, Pixel(flat, 395, 5));
            // 395 is right of 85% of 400 (that is, 340), outside the turned image.
            AssertColour(Clear, Pixel(turned, 395, 5));
            // At x 330 the turned top edge has dropped to about 29, which is near 5% of 600 (30).
            // So y 5 is still above it.
            AssertColour(Clear, Pixel(turned, 330, 5));
            AssertColour(Red, Pixel(turned, 200, 300));
            // The centre and the left edge stay covered, because the left side does not move.
            AssertColour(Red, Pixel(turned, 5, 5));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task OpenCase_SkewsThePosterInItsSlot(string renderer)
        {
            var host = Start(renderer);
            UseSet(CAItemType.Movie, "OpenCase"); // 600x860, slot 70,72,510,769, skew (0,.144)(1,0)(.2,1)(.95,.75)

            var output = await host.Enhance(Item<Movie>(Poster(400, 600, Red), "/m/a.mkv"), ImageType.Primary);

            Assert.Equal((600, 860), SizeOf(output));
            // Slot centre: 70 + 510/2 = 325 and 72 + 769/2 = 456 with integer division.
            AssertColour(Red, Pixel(output, 70 + 255, 72 + 384));
            AssertColour(Clear, Pixel(output, 72, 75)); // top-left corner moved down
            AssertColour(Clear, Pixel(output, 75, 835)); // bottom-left corner moved right
            AssertColour(Clear, Pixel(output, 575, 835)); // bottom-right corner moved up
        }
    }
}
