/*
 * Starts the plug-in through TestHost and checks what startup leaves: extracted frame and font
 * files, a renderer chosen by encoder name, and 13 enhancers on both renderer and host. The second
 * test saves changed settings, restarts in the same folder and expects them back.
 */
using System.IO;
using CoverArt;
using CoverArt.NetVips;
using CoverArt.Skia;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Job 1: the plug-in starts as the host loads it.</summary>
    public class StartTests
    {
        [Theory]
        [InlineData("ImageMagick", typeof(NetVipsCoverArtImageProcessor))] // any encoder but Skia
        [InlineData("Skia", typeof(SkiaCoverArtImageProcessor))]
        public void Start_ExtractsResources_PicksRendererByEncoderName_RegistersEnhancers(string encoder, System.Type renderer)
        {
            var host = TestHost.Start(encoder);

            Assert.True(File.Exists(Plugin.Instance.GetExtractedResourceFilePath("mframe")));
            Assert.True(File.Exists(Plugin.Instance.GetExtractedFontFilePath("seguisb.ttf")));
            Assert.IsType(renderer, ServerEntryPoint.Instance.CoverArtImageProcessor);
            Assert.Equal(13, ServerEntryPoint.Instance.CoverArtImageProcessor.Enhancers.Count);
            Assert.Equal(13, host.ImageProcessor.ImageEnhancers.Count);
        }

        [Fact]
        public void Start_ReadsTheSavedConfigurationBack()
        {
            // Both starts share this folder, so the second one finds the file the first one saved.
            var folder = TestHost.NewFolder();
            var first = TestHost.Start("NetVips", folder);
            Assert.True(File.Exists(first.Plugin.ConfigurationFilePath));
            Plugin.Config.IgnoredFolders.Add("/media/skip");
            TestHost.Default.EnhanceBanners = false;
            first.Plugin.SaveConfiguration();

            var second = TestHost.Start("NetVips", folder);

            // Plugin.Instance now points at a new plug-in, so the values below are read through
            // the second start.
            Assert.NotSame(first.Plugin, Plugin.Instance);
            Assert.Equal(new[] { "/media/skip" }, Plugin.Config.IgnoredFolders);
            Assert.False(TestHost.Default.EnhanceBanners);
        }
    }
}
