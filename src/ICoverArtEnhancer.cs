/*
 * Declares one asynchronous call that takes the same arguments as
 * IImageEnhancer.EnhanceImageAsync.
 */
using System.Threading.Tasks;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

namespace CoverArt
{
    public interface ICoverArtEnhancer
    {
        Task EnhanceImageAsync(BaseItem item, string inputPath, string outputPath, ImageType imageType, int imageIndex);
    }
}
