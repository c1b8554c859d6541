/*
 * Enhances generic video images in exactly the same way as movies: it uses the AutoThumbMovie item
 * type and a frame label from GetFrameType, computed from the profile for the item's path.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtVideoEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtVideoEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);
            var frameType = GetFrameType(item, profile);
            var caItemType = Entities.CAItemType.AutoThumbMovie;

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            return EnhanceImage(originalImage, profile, caItemType, frameType, item);
        }
    }
}
