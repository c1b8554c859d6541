/*
 * Adds banner-style cover art to an item's image by looking up a profile from the item's path and
 * passing it, with an item type taken from the runtime class name, to the base enhancement
 * routine.
 */
namespace CoverArt.Skia
{
    using MediaBrowser.Controller.Drawing;
    using MediaBrowser.Controller.Entities;
    using MediaBrowser.Model.Entities;
    using SkiaSharp;
    using CoverArt.Entities;

    internal class CoverArtBannerEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtBannerEnhancer(IImageProcessor imageProcessor)
             : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);
            // Uses the runtime class name, so a subclass is mapped by its own name rather than its
            // base's.
            var itemType = CommonHelper.GetCAItemType(item.GetType().Name);
            // The imageType and imageIndex arguments are not used here.
            return EnhanceImage(originalImage, profile, itemType, "Banner", item, null);
        }
    }
}
