/*
 * The one enhancer here that takes Thumb images rather than Primary, and it takes them for every
 * item type.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtThumbEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtThumbEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Thumb images of any item, unless the profile ignores them as Thumb.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            // The Thumb path itself is checked, so an item with a thumb but no primary image still
            // qualifies; the profile is read only when both earlier tests pass.
            return imageType == ImageType.Thumb && !String.IsNullOrEmpty(item.GetImagePath(ImageType.Thumb)) &&
                   !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Thumb);
        }
    }
}
