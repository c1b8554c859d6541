/*
 * Host-facing support check for collection images; everything else is inherited from
 * CoverArtBaseEnhancer.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtCollectionEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtCollectionEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of collection folders and user views, unless the profile ignores them as
        /// Collection.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                // Either type test is enough, so user views and collection folders are both judged
                // by the Collection setting of the profile for the item's path.
                return (item is ICollectionFolder || item is UserView) && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Collection);
            }

            return false;
        }
    }
}
