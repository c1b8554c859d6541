/*
 * Enhances thumbnail images by passing them to the base EnhanceImage routine as the Thumb item
 * type, with the fixed label "Thumb" and the profile for the item's path.
 */
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using NetVips;

namespace CoverArt.NetVips
{
    internal class CoverArtThumbEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtThumbEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {
        }

        protected override Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, ImageType imageType, int imageIndex)
        {
            var profile = Plugin.Config.GetProfile(item.Path);

            // Unlike the other enhancers, no debug line is logged before enhancing.
            return EnhanceImage(originalImage, profile, Entities.CAItemType.Thumb, "Thumb", item);
        }
    }
}
