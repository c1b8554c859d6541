using System.IO;
using CoverArt;
using MediaBrowser.Controller.Entities.Movies;
using Xunit;
using Xunit.Abstractions;

namespace CoverArtTests
{
    public class Scratch
    {
        private readonly ITestOutputHelper _out;
        public Scratch(ITestOutputHelper o) { _out = o; }
        [Theory]
        [InlineData("NetVips")]
        [InlineData("Skia")]
        public async System.Threading.Tasks.Task Time(string r)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var host = TestHost.Start(r);
            _out.WriteLine("start " + sw.ElapsedMilliseconds);
            var m = TestHost.Item<Movie>(TestHost.Image(400, 600, 200, 30, 30));
            var p = await host.Enhance(m, MediaBrowser.Model.Entities.ImageType.Primary);
            _out.WriteLine("enh " + sw.ElapsedMilliseconds + " " + TestHost.SizeOf(p) + string.Join(",", TestHost.Pixel(p, 323, 479)) + " corner " + string.Join(",", TestHost.Pixel(p, 1, 1)));
            var m2 = TestHost.Item<Movie>(TestHost.Image(400, 600, 200, 30, 30));
            p = await host.Enhance(m2, MediaBrowser.Model.Entities.ImageType.Primary);
            _out.WriteLine("enh2 " + sw.ElapsedMilliseconds);
        }
    }
}
