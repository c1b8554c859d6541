/*
 * Host-facing support check for game cover images; the rest is inherited from
 * CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtGameEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtGameEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of games, unless the profile ignores them as Game.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            // A game whose Primary image path is null or empty is never enhanced, and the profile
            // is read only for games that have such a path.
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                return item is Game && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Game);
            }

            return false;
        }
    }
}
