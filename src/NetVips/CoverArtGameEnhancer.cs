/*
 * Enhances game images by passing them to the base EnhanceImage routine as the Game item type,
 * using the profile for the item's path.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtGameEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtGameEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            // Unlike the fixed labels in most enhancers, the frame label here comes from
            // GetFrameType for this item and profile.
            return EnhanceImage(originalImage, profile, Entities.CAItemType.Game, GetFrameType(item, profile), item);
        }
    }
}
