using System.Collections.Generic;
using System.Threading.Tasks;
using CoverArt.API;
using CoverArt.Entities;
using MediaBrowser.Controller.Net;
using MediaBrowser.Model.Services;

namespace CoverArt
{
    /// <summary>
    /// A renderer: its enhancers, its image sets and the API's images.
    /// </summary>
    public interface ICoverArtImageProcessor
    {
        List<ICoverArtEnhancer> Enhancers { get; }

        BaseImageSet CreateImageSet();

        BaseImageSet CreateImageSet(string name, int rotation);

        Task<object> GetImageResult(ImageRequest request, IRequest fullRequest, IHttpResultFactory resultFactory);
    }
}
