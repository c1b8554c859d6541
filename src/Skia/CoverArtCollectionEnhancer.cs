/*
 * Handles collection images like the other enhancers, tagging them with the Collection item type
 * and the "default" frame type before handing the bitmap, profile and item to the base class's
 * EnhanceImage.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtCollectionEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtCollectionEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            // Logs through the server entry point's shared logger rather than the inherited
            // Logger.
            ServerEntryPoint.Instance.Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Collection;

            return EnhanceImage(originalImage, profile, itemType, "default", item);
        }
    }
}
