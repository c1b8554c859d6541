/*
 * Enhances album artwork: it looks up the profile for the item's path, logs the item's primary
 * image path at debug level and passes the image to the base EnhanceImage with the Album item type
 * and the label "Album".
 */
using CoverArt.Entities;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    class CoverArtAlbumEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtAlbumEnhancer(IImageProcessor imageProcessor) : base(imageProcessor) { }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            return EnhanceImage(originalImage, profile, CAItemType.Album, "Album", item);
        }
    }
}
