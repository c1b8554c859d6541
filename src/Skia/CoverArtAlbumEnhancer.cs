/*
 * Skia drawing for album art. The original bitmap goes to the inherited EnhanceImage together with
 * the profile chosen by path, the Album category and the text "Album", and the bitmap it returns
 * is the result.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

using CoverArt.Entities;
using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtAlbumEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtAlbumEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // The profile is chosen from the item's path, while the item type is always Album.
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            // Logs the primary image path whatever imageType is.
            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            return EnhanceImage(originalImage, profile, CAItemType.Album, "Album", item);
        }
    }
}
