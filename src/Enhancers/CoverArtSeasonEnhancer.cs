/*
 * Lets the host enhance a season's Primary image and inherits the cache key and the drawing from
 * CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtSeasonEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeasonEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of seasons, unless the profile ignores them as Season.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // Season and Series are distinct classes, so a series fails this test and is left
                // to its own enhancer, even though both are folders.
                return item is Season && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Season);
            }

            return false;
        }
    }
}
