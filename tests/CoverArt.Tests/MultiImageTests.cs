using System.IO;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.Entities;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Model.Entities;
using Xunit;
using static CoverArtTests.TestHost;

namespace CoverArtTests
{
    /// <summary>Job 9: box sets and folders drawn from their children's posters or discs.</summary>
    public class MultiImageTests
    {
        /// <summary>A red box set with blue child movies (each with green disc art), years 2001 on.</summary>
        private static BoxSet BoxSetOf(int children)
        {
            var boxSet = new BoxSet { Name = "Box" }.With(Poster(400, 600, Red));
            for (var i = 0; i < children; i++)
            {
                var movie = new Movie { Name = "Child" + i, ProductionYear = 2001 + i }.With(Poster(400, 600, Blue));
                movie.SetImagePath(ImageType.Disc, Poster(400, 400, Green));
                boxSet.Children.Add(movie);
            }
            return boxSet;
        }

        private static async Task<string> Draw(string renderer, string set, int children)
        {
            var host = Start(renderer);
            UseSet(CAItemType.Boxset, set);
            return await host.Enhance(BoxSetOf(children), ImageType.Primary);
        }

        /// <summary>Up to four children (650x900 enhanced posters), each 65 px further down and right.</summary>
        [Theory]
        [InlineData("NetVips", 1, 650, 900)]
        [InlineData("Skia", 1, 650, 900)]
        [InlineData("NetVips", 7, 845, 1095)]
        [InlineData("Skia", 7, 845, 1095)]
        public async Task Stack_OffsetsUpToFourChildren(string renderer, int children, int width, int height)
        {
            var output = await Draw(renderer, "Stack", children);

            Assert.Equal((width, height), SizeOf(output));
            AssertColour(Blue, Pixel(output, width - 325, height - 450));
        }

        /// <summary>Seven fixed 300x450 slots on 640x360; (560,300) lies only in slots five and six.</summary>
        [Theory]
        [InlineData("NetVips", 1, false)]
        [InlineData("Skia", 1, false)]
        [InlineData("NetVips", 7, true)]
        [InlineData("Skia", 7, true)]
        public async Task Collage_FillsASlotPerChild(string renderer, int children, bool lastSlotsFilled)
        {
            var output = await Draw(renderer, "Collage", children);

            Assert.Equal((640, 360), SizeOf(output));
            AssertColour(Blue, Pixel(output, 100, 100));
            AssertColour(lastSlotsFilled ? Blue : Clear, Pixel(output, 560, 300));
        }

        /// <summary>
        /// Up to three children turned -20, 0 and 20 degrees on a 1.9 x 1.35 canvas. With up to two
        /// the upright one sits at x 390 (reaching x 1034); with more, the fan starts at x 0.
        /// </summary>
        [Theory]
        [InlineData("NetVips", 1, false)]
        [InlineData("NetVips", 2, true)]
        [InlineData("Skia", 2, true)]
        [InlineData("NetVips", 3, false)]
        [InlineData("Skia", 7, false)]
        public async Task Fan_SpreadsUpToThreeChildren(string renderer, int children, bool reachesRight)
        {
            var output = await Draw(renderer, "Fan", children);

            Assert.Equal((1235, 1215), SizeOf(output)); // 650x900 children
            AssertColour(Blue, Pixel(output, 600, 600));
            AssertColour(reachesRight ? Blue : Clear, Pixel(output, 1020, 600));
        }

        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async Task CaseFan_DrawsTheFanIntoTheCase(string renderer)
        {
            var withChildren = await Draw(renderer, "CaseFan", 2);
            var alone = await Draw(renderer, "CaseFan", 0);

            Assert.Equal((620, 790), SizeOf(withChildren)); // the BD side case
            Assert.Equal((620, 790), SizeOf(alone));
            AssertColour(Blue, Pixel(withChildren, 62 + 279, 237 + 276)); // centre of the fan's box (10%,30%)..(100%,100%)
            AssertColour(Red, Pixel(alone, 62 + 279, 237 + 276));
        }

        /// <summary>Discs right-aligned on a canvas 140 px wider than the case; with more than two they start higher.</summary>
        [Theory]
        [InlineData("NetVips", 1, false)]
        [InlineData("Skia", 1, false)]
        [InlineData("NetVips", 3, true)]
        [InlineData("Skia", 3, true)]
        public async Task Discs_ShowTheChildrensDiscArtBesideTheCase(string renderer, int children, bool startHigh)
        {
            var output = await Draw(renderer, "Discs", children);

            Assert.Equal((740, 900), SizeOf(output)); // Case.png 600x900 + 140
            AssertColour(Green, Pixel(output, 700, 300));
            AssertColour(startHigh ? Green : Clear, Pixel(output, 700, 60));
            AssertColour(Red, Pixel(output, 15 + 255, 85 + 330));
        }

        /// <summary>
        /// CDs sets draw blank discs (one per child, at most six) along the bottom of the cover;
        /// with more than six the first is the faded disc. Both are made opaque here.
        /// </summary>
        [Theory]
        [InlineData("NetVips", 1, 500, 750, "blank")]
        [InlineData("Skia", 1, 500, 750, "blank")]
        [InlineData("Skia", 2, 360, 750, "blank")]
        [InlineData("NetVips", 1, 360, 750, "poster")]
        [InlineData("NetVips", 7, 10, 750, "faded")]
        [InlineData("Skia", 7, 10, 750, "faded")]
        public async Task CDs_DrawADiscPerChild(string renderer, int children, int x, int y, string expected)
        {
            var host = Start(renderer);
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("blankcd"), 400, 400, Green[0], Green[1], Green[2], 255);
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("fadedcd"), 400, 400, 255, 255, 0, 255);

            var output = await host.Enhance(BoxSetOf(children), ImageType.Primary); // default BoxSet set: MetroCaseCDs

            Assert.Equal((650, 900), SizeOf(output));
            AssertColour(expected == "blank" ? Green : expected == "faded" ? new[] { 255, 255, 0, 255 } : Red, Pixel(output, x, y));
        }

        /// <summary>A folder's frame type that the type map does not know is taken from its newest (or, newest first, its oldest) child.</summary>
        [Theory]
        [InlineData("NetVips", true)]
        [InlineData("Skia", true)]
        [InlineData("NetVips", false)]
        [InlineData("Skia", false)]
        public async Task MultiImageFolder_TakesItsFrameFromTheLastChild(string renderer, bool oldestFirst)
        {
            var host = Start(renderer);
            UseSet(CAItemType.Folder, "ClearCaseCDs"); // frame on top: 560x720, slot 75,25,470,668
            TestHost.Default.OldestCoverFirst = oldestFirst;
            WriteImage(Plugin.Instance.GetExtractedResourceFilePath("cc_bdlogo"), 560, 720, Green[0], Green[1], Green[2], 255);
            var folder = new Folder().With(Poster(400, 600, Red));
            folder.Children.Add(new Movie { ProductionYear = 1990, DisplayMediaType = "DVD" }.With(Poster(400, 600, Blue)));
            folder.Children.Add(new Movie { ProductionYear = 2010, DisplayMediaType = "Blu-ray" }.With(Poster(400, 600, Blue)));

            var output = await host.Enhance(folder, ImageType.Primary);

            AssertColour(oldestFirst ? Green : Red, Pixel(output, 75 + 235, 25 + 334)); // Blu-ray -> HD -> BD (type map)
        }
    }
}
