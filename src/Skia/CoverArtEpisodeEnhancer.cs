/*
 * Enhances episode images: the profile is chosen from configuration by the item's path, the
 * primary image path is logged, and the base class's EnhanceImage receives the Episode item type
 * with "Episode" as the frame type.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

using CoverArt.Entities;
using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtEpisodeEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtEpisodeEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Episode;

            return EnhanceImage(originalImage, profile, itemType, "Episode", item);
        }
    }
}
