/*
 * Enhances series images by taking the profile for the item's path and passing the image to the
 * base EnhanceImage routine as the Series item type, with the fixed label "Series".
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtSeriesEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeriesEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            return EnhanceImage(originalImage, profile, Entities.CAItemType.Series, "Series", item);
        }
    }
}
