using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Audio;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Model.Entities;
using System;
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;

namespace CoverArt.Enhancers
{
    internal class CoverArtFolderEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtFolderEnhancer(IImageProcessor imageProcessor)
            : base(imageProcessor)
        {
        }

        /// <summary>
        /// Primary images of folders, genres and studios that no other enhancer takes (series, seasons,
        /// box sets, music, collection folders and user views have their own), checked as Folder.
        /// </summary>
        protected override bool SupportsInternal(BaseItem item, ImageType imageType)
        {
            if (imageType == ImageType.Primary && !String.IsNullOrEmpty(item.PrimaryImagePath))
            {
                return (item is Folder || item is Genre || item is GameGenre || item is Studio) &&
                       !(item is Series || item is Season || item is BoxSet || item is MusicAlbum || item is MusicArtist ||
                         item is ICollectionFolder || item is UserView) && !Plugin.Config.GetProfile(item.Path).Ignore(item, CAItemType.Folder);
            }

            return false;
        }
    }
}
