/*
 * Decides whether a movie's primary image is enhanced: it must have a primary image path, and the
 * profile of the movie's folder must not ignore it as a Movie.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtMovieEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtMovieEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of movies, unless the profile for the item's path ignores them as Movie.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // GetProfile picks the innermost configured folder holding the path, else
                // "default", so the ignore rules follow the movie's location.
                return item is Movie && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Movie);
            }

            // Other image types, and items with no primary image, are never taken here.
            return false;
        }
    }
}
