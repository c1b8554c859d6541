using System.IO;
using MediaBrowser.Model.Entities;

namespace CoverArt.Testers
{
    /// <summary>
    /// The overlay name for a video stream's HDR type, or null when the stream is not of that type.
    /// </summary>
    public static class MediaInfoTester
    {
        public static string TestDolbyVision(MediaStream stream, string overlayFolder)
        {
            return stream.AsVideoStream().ExtendedVideoType == ExtendedVideoTypes.DolbyVision ? Path.Combine(overlayFolder, "hdr_dolbyvision") : null;
        }

        public static string TestHdr10Plus(MediaStream stream, string overlayFolder)
        {
            return stream.AsVideoStream().ExtendedVideoType == ExtendedVideoTypes.Hdr10Plus ? Path.Combine(overlayFolder, "hdr_hdr10plus") : null;
        }

        /// <summary>
        /// HDR10 and HLG share the plain HDR overlay.
        /// </summary>
        public static string TestHdr(MediaStream stream, string overlayFolder)
        {
            var type = stream.AsVideoStream().ExtendedVideoType;
            return type == ExtendedVideoTypes.Hdr10 || type == ExtendedVideoTypes.HyperLogGamma ? Path.Combine(overlayFolder, "hdr_hdr") : null;
        }
    }
}
