/*
 * Lets the host enhance an episode's Primary image and inherits the cache key and the drawing from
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
    internal class CoverArtEpisodeEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtEpisodeEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of episodes, unless the profile ignores them as Episode.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // The short-circuiting && looks up the profile by the episode's own path only
                // after the type test passes, so other items never read the configuration.
                return item is Episode && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Episode);
            }

            return false;
        }
    }
}
