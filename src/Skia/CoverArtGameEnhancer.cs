/*
 * Enhances game images; unlike most enhancers here, the frame type is not fixed but comes from the
 * base class's GetFrameType, which receives both the item and its path-based profile, before
 * EnhanceImage runs with the Game item type.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

using CoverArt.Entities;
using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtGameEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtGameEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Game;

            return EnhanceImage(originalImage, profile, itemType, GetFrameType(item, profile), item);
        }
    }
}
