/*
 * Enhances movie images with the AutoThumbMovie item type, the same one the video enhancer uses.
 * The profile for the item's path is fetched first because GetFrameType needs it to pick the frame
 * type, and both are then passed to EnhanceImage.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtMovieEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtMovieEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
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
