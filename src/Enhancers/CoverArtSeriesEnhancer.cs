/*
 * Lets the host enhance a series' Primary image and inherits the cache key and the drawing from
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
    internal class CoverArtSeriesEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtSeriesEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of series, unless the profile ignores them as Series.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // Only the Series class passes; its seasons and episodes are separate items that
                // other enhancers judge.
                return item is Series && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Series);
            }

            return false;
        }
    }
}
