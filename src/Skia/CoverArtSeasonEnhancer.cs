/*
 * Enhances season images, choosing the frame type from the season number so that specials can be
 * framed apart from regular seasons.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtSeasonEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeasonEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            MediaBrowser.Controller.Entities.TV.Season season = item as MediaBrowser.Controller.Entities.TV.Season;

            // Only a Season whose IndexNumber is exactly 0 gets "Specials"; season 3, a null
            // IndexNumber, or an item that is not a Season (so season is null) all fall to
            // "Season".
            return EnhanceImage(originalImage, profile, CAItemType.Season, season?.IndexNumber is 0 ? "Specials" : "Season", item);
        }
    }
}
