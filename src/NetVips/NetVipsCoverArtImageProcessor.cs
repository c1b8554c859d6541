/*
 * Carries out the plugin's image work with NetVips: it builds one enhancer of each kind in a fixed
 * order, creates image sets by name and rotation, and answers image requests. A resource request
 * loads an embedded file from its extracted path, and a preview request renders a movie-enhancer
 * preview for a named profile. Either image is then written to a uniquely named PNG in the temp
 * directory and returned as a static file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CoverArt.API;
using CoverArt.Configuration;
using CoverArt.Entities;
using CoverArt.Enhancers;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Net;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Services;

namespace CoverArt.NetVips
{
    public class NetVipsCoverArtImageProcessor : ICoverArtImageProcessor
    {
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationPaths _appPaths;
        private readonly IImageProcessor _imageProcessor;

        public List<ICoverArtEnhancer> Enhancers { get; private set; }

        public IImageEncoder CoreEncoder { get; private set; }

        public NetVipsCoverArtImageProcessor(IFileSystem fileSystem, IApplicationPaths appPaths, IImageProcessor imageProcessor, IImageEncoder coreEncoder)
        {
            _fileSystem = fileSystem;
            _appPaths = appPaths;
            _imageProcessor = imageProcessor;
            CoreEncoder = coreEncoder;

            Enhancers = new List<ICoverArtEnhancer>();

            AddEnhancers();
        }

        /// <summary>
        /// Enhancers stay in the order they are added here, so anything that walks the list sees
        /// the album enhancer first and the video enhancer last.
        /// </summary>
        private void AddEnhancers()
        {
            Enhancers.Add(new CoverArtAlbumEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtBannerEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtBoxsetEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtCollectionEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtEpisodeEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtFolderEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtGameEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtMovieEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtSeasonEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtSeriesEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtThumbEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtTrailerEnhancer(_imageProcessor));
            Enhancers.Add(new CoverArtVideoEnhancer(_imageProcessor));
        }

        /// <summary>
        /// Returns no image set; ProfileDefinition.GetImageSet passes this result on when its
        /// fallback set was never built.
        /// </summary>
        public BaseImageSet CreateImageSet()
        {
            return null;
        }

        public BaseImageSet CreateImageSet(string name, int rotation)
        {
            return new ImageSet(name, rotation);
        }


        public Task<object> GetImageResult(ImageRequest request, IRequest fullRequest, IHttpResultFactory resultFactory)
        {
            Task<object> result;
            switch (request.ImageType)
            {
                case "resource":
                    // The using block disposes the image only after GetFileResult has written it
                    // to disk, and disk is where the returned result reads from.
                    using (global::NetVips.Image image = global::NetVips.Image.NewFromFile(Plugin.Instance.GetExtractedResourceFilePath(request.Path)))
                    {
                        result = GetFileResult(image, fullRequest, resultFactory);
                    }
                    break;
                case "preview":
                    // The profile name goes through PluginConfiguration.CleanPath before the
                    // lookup, so it must match a stored key once cleaned.
                    ProfileDefinition profile = Plugin.Config.Profiles[PluginConfiguration.CleanPath(request.ProfileName)];
                    CoverArtMovieEnhancer movieEnhancer = new CoverArtMovieEnhancer(_imageProcessor);

                    using (global::NetVips.Image previewImage = movieEnhancer.BuildPreviews(profile, request.ItemType, request.Overlays))
                    {
                        result = GetFileResult(previewImage, fullRequest, resultFactory);
                    }
                    break;
                default:
                    // Any image type other than resource or preview is rejected.
                    throw new ArgumentException("Unexpected ImageType");
            }

            return result;
        }

        private Task<object> GetFileResult(global::NetVips.Image image, IRequest fullRequest, IHttpResultFactory resultFactory)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (fullRequest == null)
            {
                throw new ArgumentNullException("fullRequest");
            }

            // create unique temp filepath in case of concurrent requests
            string outputPath = Path.Combine(_appPaths.TempDirectory, Guid.NewGuid().ToString() + ".png");
            // The temp directory may not exist yet; creating it first lets WriteToFile succeed.
            _fileSystem.CreateDirectory(Path.GetDirectoryName(outputPath));
            // The .png extension on the path chooses the format NetVips writes.
            image.WriteToFile(outputPath, null);

            // The file is served from the temp path and shared for reading; nothing here deletes
            // it.
            return resultFactory.GetStaticFileResult(fullRequest, outputPath, FileShareMode.Read);
        }
    }
}
