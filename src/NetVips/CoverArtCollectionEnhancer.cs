/*
 * Enhances collection images by looking up the profile for the item's path, logging, and passing
 * the image to the base EnhanceImage routine as the Collection item type.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtCollectionEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtCollectionEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);

            // This logs through ServerEntryPoint.Instance.Logger, while the other enhancers use
            // the inherited Logger.
            ServerEntryPoint.Instance.Logger.Debug("CoverArt will treat {0}", item.PrimaryImagePath);
            // Collections share the "default" frame label with folders.
            return EnhanceImage(originalImage, profile, Entities.CAItemType.Collection, "default", item);
        }
    }
}
