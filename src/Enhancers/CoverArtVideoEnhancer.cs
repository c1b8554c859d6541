/*
 * Catch-all among the enhancers for Primary images of plain videos; the cache key and the drawing
 * come from CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtVideoEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtVideoEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of videos that no other enhancer takes (not movies, episodes or trailers),
        /// checked as Movie.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // The exclusions keep this class apart from the episode and trailer enhancers, so
                // at most one of them supports an item. A plain Video passes, a Movie gets false
                // here, and an Episode goes to CoverArtEpisodeEnhancer.
                return item is Video && !(item is Movie) && !(item is Episode) && !(item is Trailer) && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Movie);
            }

            return false;
        }
    }
}
