// Shared helpers: start the plug-in as the host does (example/Program.cs) on a fresh temp folder,
// make plain-colour test images and read pixels back.
using System;
using System.IO;
using System.Linq;
using CoverArt;
using CoverArt.Entities;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoverArtTests
{
    public static class TestHost
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "CoverArt.Tests", Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            // The test host is not always let exit normally, so earlier runs' folders are swept here too.
            foreach (var old in Directory.CreateDirectory(Path.GetDirectoryName(Root)).GetDirectories()
                .Where(d => d.LastWriteTimeUtc < DateTime.UtcNow.AddHours(-1)))
            {
                try { old.Delete(true); } catch { }
            }
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { Directory.Delete(Root, true); } catch { }
            };
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The plug-in loaded, started and registered by the example's host, as the program does.</summary>
        public static ExampleHost Start(string renderer, string folder = null) => ExampleHost.Start(folder ?? NewFolder(), renderer);

        public static ProfileDefinition Default => Plugin.Config.Profiles["default"];

        /// <summary>Sets the default profile's image set of an item type; call it before the profile's first use.</summary>
        public static void UseSet(string itemType, string imageSet, int rotation = 0)
        {
            Default.ImageSets[itemType] = new ImageSetDef { ImageSetName = imageSet, Rotation = rotation };
        }

        public static readonly int[] Red = { 200, 30, 30, 255 }, Green = { 30, 200, 30, 255 }, Blue = { 30, 30, 200, 255 }, Clear = { 0, 0, 0, 0 };

        /// <summary>A plain-colour poster of one of the colours above.</summary>
        public static string Poster(int width, int height, int[] colour) => Image(width, height, colour.Select(c => (double)c).ToArray());

        /// <summary>A plain-colour PNG: three values give RGB, four RGBA.</summary>
        public static string Image(int width, int height, params double[] colour)
        {
            var path = Path.Combine(Root, "images", $"{width}x{height}_{string.Join("_", colour)}.png");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var black = NetVips.Image.Black(width, height, bands: colour.Length))
                using (var image = black.NewFromImage(colour))
                {
                    image.WriteToFile(path);
                }
            }
            return path;
        }

        /// <summary>Writes a plain-colour PNG at a given path, e.g. a badge or over an extracted resource.</summary>
        public static void WriteImage(string path, int width, int height, params double[] colour)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(Image(width, height, colour), path, true);
        }

        public static T Item<T>(string image, string path = null, ImageType type = ImageType.Primary) where T : BaseItem, new()
        {
            var item = new T { Name = typeof(T).Name, Path = path };
            item.SetImagePath(type, image);
            return item;
        }

        public static T With<T>(this T item, string image, ImageType type = ImageType.Primary) where T : BaseItem
        {
            item.SetImagePath(type, image);
            return item;
        }

        public static (int Width, int Height) SizeOf(string path)
        {
            using (var image = NetVips.Image.NewFromFile(path))
            {
                return (image.Width, image.Height);
            }
        }

        /// <summary>The pixel as RGBA (alpha 255 when the file has none).</summary>
        public static int[] Pixel(string path, int x, int y)
        {
            using (var image = Rgba(path))
            {
                return image.Getpoint(x, y).Select(v => (int)Math.Round(v)).ToArray();
            }
        }

        public static void AssertColour(int[] expected, int[] actual, int tolerance = 16)
        {
            Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a)).All(d => d <= tolerance),
                $"expected ({string.Join(",", expected)}) but was ({string.Join(",", actual)})");
        }

        private static NetVips.Image Rgba(string path)
        {
            var image = NetVips.Image.NewFromFile(path);
            return image.Bands == 4 ? image : image.Bandjoin(255);
        }

        public static double MaxAlpha(string path, int x, int y, int width, int height)
        {
            using (var crop = Rgba(path).Crop(x, y, width, height))
            using (var alpha = crop[3])
            {
                return alpha.Max();
            }
        }

        /// <summary>True when the two images differ anywhere inside the rectangle.</summary>
        public static bool Differs(string a, string b, int x, int y, int width, int height)
        {
            using (var ca = Rgba(a).Crop(x, y, width, height))
            using (var cb = Rgba(b).Crop(x, y, width, height))
            using (var diff = (ca - cb).Abs())
            {
                return diff.Max() > 8;
            }
        }
    }
}
