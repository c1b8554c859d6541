/*
 * Implements the host's enhancer interface once for every item category. Supports defers to each
 * subclass's SupportsInternal, and the cache key comes from the configured profile. The drawing
 * goes to the active renderer's enhancer that has the same class name.
 */
using System.Linq;
using System.Threading.Tasks;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

namespace CoverArt.Enhancers
{
    /// <summary>
    /// The enhancers the host calls. Each decides which items it takes; the drawing is done by the
    /// renderer's enhancer of the same class name.
    /// </summary>
    public abstract class CoverArtBaseEnhancer : IImageEnhancer
    {
        protected CoverArtBaseEnhancer(IImageProcessor imageProcessor)
        {
            ImageProcessor = imageProcessor;
        }

        protected IImageProcessor ImageProcessor { get; private set; }

        protected abstract bool SupportsInternal(BaseItem item, ImageType imageType);

        public bool Supports(BaseItem item, ImageType imageType)
        {
            return SupportsInternal(item, imageType);
        }

        public string GetConfigurationCacheKey(BaseItem item, ImageType imageType)
        {
            // The profile chosen by the item's path supplies the key, so changing that profile
            // changes the cache file name and the image is drawn again.
            return Plugin.Config.GetProfile(item.Path).GetConfigurationCacheKey(item, imageType);
        }

        public Task EnhanceImageAsync(BaseItem item, string inputFile, string outputFile, ImageType imageType, int imageIndex)
        {
            var name = GetType().Name;
            // Only the short class name is matched, so CoverArtSeasonEnhancer finds the renderer's
            // class of that name in another namespace. First throws when the renderer has no such
            // class.
            return ServerEntryPoint.Instance.CoverArtImageProcessor.Enhancers
                .First(e => e.GetType().Name == name)
                .EnhanceImageAsync(item, inputFile, outputFile, imageType, imageIndex);
        }
    }
}
