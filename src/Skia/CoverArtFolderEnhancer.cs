/*
 * Treats folder images by fetching the profile matching the item's path and passing the original
 * bitmap to the base class's EnhanceImage with the Folder item type. The frame type is the fixed
 * string "default", the same one collections use, so folders get no per-item frame choice.
 */
using System.IO;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Audio;
using MediaBrowser.Controller.MediaEncoding;
using MediaBrowser.Controller.Playlists;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;
using NetVips;

using SkiaSharp;

namespace CoverArt.Skia
{
    internal class CoverArtFolderEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtFolderEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);

            string itemType = CAItemType.Folder;

            return EnhanceImage(originalImage, profile, itemType, "default", item);
        }
    }
}
