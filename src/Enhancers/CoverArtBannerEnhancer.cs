/*
 * Lets the banner enhancer accept an image only when it is a banner with a stored path, the
 * profile for the item's path has banner enhancement on, and that profile does not ignore the item
 * under the type GetCAItemType maps its class name to.
 */
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

namespace CoverArt.Enhancers
{
    class CoverArtBannerEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtBannerEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            return imageType == ImageType.Banner && !String.IsNullOrEmpty(item.GetImagePath(ImageType.Banner)) &&
                   Plugin.Config.GetProfile(item.Path).EnhanceBanners &&
                   !Plugin.Config.GetProfile(item.Path).Ignore(item, CommonHelper.GetCAItemType(item.GetType().Name));
        }
    }
}
