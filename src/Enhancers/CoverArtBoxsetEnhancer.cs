/*
 * Decides for the host whether a box set's Primary image is enhanced; the cache key and the
 * drawing come from CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtBoxsetEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtBoxsetEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of box sets, unless the profile ignores them as BoxSet.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            // Other image types and items without a primary path return false before the type
            // test, and only box sets cause a profile lookup.
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                return item is BoxSet && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Boxset);
            }

            return false;
        }
    }
}
