/*
 * Adds cover-art decoration to box set images: the override looks up the profile for the item's
 * path, logs the primary image path, and passes the image to the base class's EnhanceImage with
 * the Boxset item type and the fixed "BoxSet" frame type.
 */
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtBoxsetEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtBoxsetEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Boxset;

            return EnhanceImage(originalImage, profile, itemType, "BoxSet", item);
        }
    }
}
