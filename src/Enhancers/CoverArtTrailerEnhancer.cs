/*
 * Lets the host enhance a trailer's Primary image and inherits the cache key and the drawing from
 * CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtTrailerEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtTrailerEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of trailers, unless the profile ignores them as Trailer.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // Trailer derives from Video, and the video enhancer excludes trailers, so only
                // this class claims a trailer's Primary image.
                return item is Trailer && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Trailer);
            }

            return false;
        }
    }
}
