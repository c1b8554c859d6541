/*
 * Decides whether the album enhancer handles an image: it accepts only a primary image that has a
 * stored path, on a MusicAlbum or Audio item, and only when the profile picked for the item's path
 * does not ignore it as an album.
 */
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Audio;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;
using System.IO;

namespace CoverArt.Enhancers
{
    internal class CoverArtAlbumEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtAlbumEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                //box-enhance images unless we're told not to
                return (item is MusicAlbum ||
                        item is Audio) && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Album);
            }

            return false;
        }
    }
}
