/*
 * Enhances season images as the Season item type, picking the frame label according to whether the
 * season is the specials season.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtSeasonEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeasonEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            // If the cast fails or IndexNumber is null, the comparison is false and the label is
            // "Season". Only an index of exactly 0 gives "Specials"; for example, index 3 gives
            // "Season".
            return EnhanceImage(originalImage, profile, Entities.CAItemType.Season, (item as Season)?.IndexNumber == 0 ? "Specials" : "Season", item);
        }
    }
}
