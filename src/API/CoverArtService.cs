/*
 * Serves image requests by passing each one to the renderer that ServerEntryPoint.Run chose,
 * together with the Request the host sets and the result factory given at construction. It works
 * only after Run, because CoverArtImageProcessor stays null until then.
 */
using System.Threading.Tasks;
using MediaBrowser.Controller.Net;
using MediaBrowser.Model.Services;

namespace CoverArt.API
{
    /// <summary>
    /// The host routes ImageRequest here; the renderer in use answers it.
    /// </summary>
    public class CoverArtService : IService, IRequiresRequest
    {
        private readonly IHttpResultFactory _resultFactory;

        public CoverArtService(IHttpResultFactory resultFactory)
        {
            _resultFactory = resultFactory;
        }

        public IRequest Request { get; set; }

        public Task<object> Get(ImageRequest request)
        {
            return ServerEntryPoint.Instance.CoverArtImageProcessor.GetImageResult(request, Request, _resultFactory);
        }
    }
}
