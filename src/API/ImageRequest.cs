using MediaBrowser.Model.Services;

namespace CoverArt.API
{
    /// <summary>
    /// ImageType "resource" asks for the bundled image named by Path; "preview" for a sample of
    /// the ItemType as ProfileName draws it, with its overlays when Overlays is set.
    /// </summary>
    [Route("/CoverArt/Image", "GET")]
    public class ImageRequest
    {
        public string ImageType { get; set; }
        public string Path { get; set; }
        public string ProfileName { get; set; }
        public string ItemType { get; set; }
        public bool Overlays { get; set; }
    }
}
