/*
 * Enhances banner images with the profile found for the item's path; unlike the album enhancer,
 * its item type comes from the runtime class name of the item through CommonHelper.GetCAItemType,
 * while the label is always "Banner".
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Drawing;
using NetVips;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;

namespace CoverArt.NetVips
{
    class CoverArtBannerEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtBannerEnhancer(IImageProcessor imageProcessor) : base(imageProcessor) { }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);
            
            return EnhanceImage(originalImage, profile, CommonHelper.GetCAItemType(item.GetType().Name), "Banner", item);
        }
    }
}
