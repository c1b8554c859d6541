/*
 * Enhances thumb images with the Thumb item type and "Thumb" frame type. Unlike the other
 * enhancers it writes no debug log line, going straight from the path-based profile lookup to the
 * base class's EnhanceImage.
 */
using System.IO;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using CoverArt.Entities;

using SkiaSharp;
using NetVips;

namespace CoverArt.Skia
{
    internal class CoverArtThumbEnhancer : CoverArtBaseEnhancer
    {
        public CoverArtThumbEnhancer(IImageProcessor imageProcessor) : base(imageProcessor)
        {}

        protected override SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex)
        {
            // Get image options
            ProfileDefinition profile = Plugin.Config.GetProfile(item.Path);

            return EnhanceImage(originalImage, profile, CAItemType.Thumb, "Thumb", item);
        }
    }
}
