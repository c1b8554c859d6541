/*
 * Builds every frame file of every named image set under both renderers. It creates the set
 * through the processor, reads its private frame factory table by reflection, and asks
 * GetFrameFile for each key plus "Banner" and an unknown type. Each renderer keeps one data folder
 * for all its cases, so frames shared between sets are built once and then reused.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CoverArt;
using CoverArt.Entities;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Every frame type of every image set builds, with both renderers.</summary>
    public class FrameSetTests
    {
        /// <summary>The set names ImageSet.LoadInfo knows (both renderers list the same).</summary>
        private static readonly string[] SetNames =
        {
            "Discs", "Case", "CaseCDs", "SideCase", "SideCaseCDs", "FlatCaseDiscs", "FlatCase", "FlatCaseCDs", "MetroCase", "MetroCaseCDs",
            "OpenCase", "ThickCase", "SpineCase", "OpenCaseDiscs", "TV", "CD", "Stack", "Collage", "CaseFan", "Fan", "SideCaseDiscs", "Film",
            "Border", "ClearCaseDiscs", "ClearCase", "ClearCaseCDs", "ClearCaseThumb", "Rounded", "Plain", "DiamondDiscs", "Diamond",
            "DiamondCDs", "Polaroid", "DiamondNoSpace", "SapphireDiscs", "Sapphire", "SapphireCDs", "Plaque", "Ignore",
        };

        /// <summary>
        /// Yields one case per renderer and set name: 39 names times two renderers, 78 cases in
        /// all.
        /// </summary>
        public static IEnumerable<object[]> Sets => SetNames.SelectMany(name => new[] { new object[] { "NetVips", name }, new object[] { "Skia", name } });

        /// <summary>One data folder per renderer, so frames shared between sets are built once.</summary>
        private static readonly Dictionary<string, string> Folders = new Dictionary<string, string>
        {
            { "NetVips", TestHost.NewFolder() }, { "Skia", TestHost.NewFolder() },
        };

        [Theory]
        [MemberData(nameof(Sets))]
        public void EveryFrameTypeOfTheSetBuilds(string renderer, string setName)
        {
            // Starting on the renderer's shared folder means later sets find frames that earlier
            // cases already built.
            TestHost.Start(renderer, Folders[renderer]);
            var set = ServerEntryPoint.Instance.CoverArtImageProcessor.CreateImageSet(setName, 0);
            // The private field _frameFactories holds the frame types the set can build, keyed by
            // frame type name.
            var table = (IDictionary)set.GetType().GetField("_frameFactories", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(set);
            // Banner and a made-up name are added to check that requests outside the table still
            // yield a usable frame file.
            var frameTypes = table.Keys.Cast<string>().Concat(new[] { "Banner", "NoSuchType" }).ToList();

            Assert.Equal(setName, set.Name);
            Assert.Contains("default", frameTypes);
            Assert.Contains("Folder", frameTypes);
            var failures = new List<string>();
            foreach (var frameType in frameTypes)
            {
                try
                {
                    // A frame file that opens but has a zero width or height also counts as a
                    // failure.
                    var (width, height) = TestHost.SizeOf(set.GetFrameFile(frameType));
                    if (width == 0 || height == 0)
                    {
                        failures.Add(frameType + ": empty");
                    }
                }
                catch (System.Exception e)
                {
                    // Failures are gathered rather than thrown, so one run lists every broken
                    // frame type. Only the first line of each message is kept.
                    failures.Add(frameType + ": " + e.GetType().Name + " " + e.Message.Split('\n')[0]);
                }
            }

            Assert.Empty(failures);
        }
    }
}
