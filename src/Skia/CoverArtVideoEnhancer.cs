/*
 * Enhances generic video images exactly as movies are enhanced: the path-based profile feeds
 * GetFrameType, and EnhanceImage then runs with the AutoThumbMovie item type, so videos and movies
 * share one item type.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtVideoEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtVideoEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, MediaBrowser.Model.Entities.ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);
            string frameType = GetFrameType(item, profile);

            string itemType = CAItemType.AutoThumbMovie;

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            return EnhanceImage(originalImage, profile, itemType, frameType, item);
        }
    }
}
