/*
 * Enhances series images: the profile is selected by the item's path, the primary image path is
 * logged for debugging, and the bitmap is passed to the base class's EnhanceImage with the Series
 * item type and the fixed "Series" frame type.
 */
using System.IO;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

using NetVips;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtSeriesEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeriesEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Series;

            return EnhanceImage(originalImage, profile, itemType, "Series", item);
        }
    }
}
