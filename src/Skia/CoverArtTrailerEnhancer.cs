/*
 * Enhances trailer images by looking up the profile for the item's path, logging the primary image
 * path, and calling the base class's EnhanceImage with the Trailer item type and a fixed "Trailer"
 * frame type.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtTrailerEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtTrailerEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Trailer;
            return EnhanceImage(originalImage, profile, itemType, "Trailer", item);
        }
    }
}
