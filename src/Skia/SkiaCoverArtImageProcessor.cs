/*
 * Runs the plugin's image work on SkiaSharp: the constructor registers one enhancer per kind of
 * library item, CreateImageSet builds image sets, and GetImageResult answers HTTP image requests.
 * A "resource" request decodes an extracted plugin resource file, and a "preview" request builds a
 * preview bitmap for a stored profile. Either bitmap goes to GetFileResult, which writes it as a
 * PNG to a fresh temp file and returns a static file result for that path. The bitmap is disposed
 * only after GetFileResult has finished writing the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CoverArt.API;
using CoverArt.Configuration;
using CoverArt.Entities;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Net;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Services;
using SkiaSharp;

namespace CoverArt.Skia
{
    public class SkiaCoverArtImageProcessor : ICoverArtImageProcessor
    {
        /// <summary>
        /// Host services: the file system creates the temp directory, the paths give its location
        /// and the image processor goes to every enhancer.
        /// </summary>
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationPaths _appPaths;
        private readonly IImageProcessor _imageProcessor;

        /// <summary>
        /// Filled once in the constructor with thirteen enhancers in a fixed order; only this class
        /// can replace the list.
        /// </summary>
        public List<ICoverArtEnhancer> Enhancers { get; private set; }

        public IImageEncoder CoreEncoder { get; private set; }

        public SkiaCoverArtImageProcessor(IFileSystem fileSystem, IApplicationPaths appPaths, IImageProcessor imageProcessor, IImageEncoder coreEncoder)
        {
            _fileSystem = fileSystem;
            _appPaths = appPaths;
            _imageProcessor = imageProcessor;
            CoreEncoder = coreEncoder;
            Enhancers = new List<ICoverArtEnhancer>();
            // AddEnhancers appends to Enhancers, so it must run after the list is created.
            AddEnhancers();
        }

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
        
        public BaseImageSet CreateImageSet()
        {
            return new ImageSet();
        }

        public BaseImageSet CreateImageSet(string name, int rotation)
        {
            return new ImageSet(name, rotation);
        }

        public Task<object> GetImageResult(ImageRequest request, IRequest fullRequest, IHttpResultFactory resultFactory)
        {
            // All three arguments are checked before any work, each throwing ArgumentNullException
            // with its own name.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (fullRequest == null)
            {
                throw new ArgumentNullException(nameof(fullRequest));
            }
            if (resultFactory == null)
            {
                throw new ArgumentNullException(nameof(resultFactory));
            }

            // Only the two image types below are served; any other value throws ArgumentException.
            switch (request.ImageType)
            {
                case "resource":
                    {
                        // The request path is first turned into the extracted resource file's
                        // path; the decoded bitmap is disposed when the using block ends, after
                        // GetFileResult has written it to disk.
                        using (var decoded = CoverArtBaseEnhancer.Decode(Plugin.Instance.GetExtractedResourceFilePath(request.Path),
                            false))
                        {
                            return GetFileResult(
                                decoded,
                                fullRequest,
                                resultFactory);
                        }
                    }
                case "preview":
                    {
                        // The profile name is cleaned with PluginConfiguration.CleanPath before it
                        // is used as the key into the stored profiles.
                        ProfileDefinition profile = Plugin.Config.Profiles[PluginConfiguration.CleanPath(request.ProfileName)];
                        // A new movie enhancer builds the preview whatever item type is requested,
                        // rather than one taken from Enhancers; the requested item type and
                        // overlays are passed on to it.
                        using (var preview = new CoverArtMovieEnhancer(_imageProcessor)
                            .BuildPreviews(profile, request.ItemType, request.Overlays))
                        {
                            return GetFileResult(preview, fullRequest, resultFactory);
                        }
                    }
                default:
                    throw new ArgumentException("Unexpected ImageType");
            }
        }

        private Task<object> GetFileResult(SKBitmap wand, IRequest fullRequest, IHttpResultFactory resultFactory)
        {
            // A new GUID per call gives each result its own PNG file, so concurrent requests never
            // share a file.
            string tempFile = Path.Combine(_appPaths.TempDirectory, Guid.NewGuid().ToString() + ".png");
            // Makes sure the temp directory exists before the file is opened.
            _fileSystem.CreateDirectory(Path.GetDirectoryName(tempFile));

            // A zero pixel address means the bitmap has no pixel memory, so the call stops with an
            // exception before any file is written.
            var pixels = wand.GetPixels();
            if (pixels == IntPtr.Zero)
            {
                throw new Exception("GetPixels returned Zero");
            }

            // The native write stream is checked before encoding and closed when the block ends,
            // so the file is complete before it is served.
            using (var stream = new SKFileWStream(tempFile))
            {
                if (!stream.IsValid)
                {
                    throw new Exception(String.Format("SKFileWStream is not valid for {0}", tempFile));
                }

                using (var pixmap = new SKPixmap(wand.Info, pixels))
                {
                    // Encode reports failure by returning false, which becomes an exception naming
                    // the file.
                    if (!pixmap.Encode(stream, SKEncodedImageFormat.Png, 100))
                    {
                        throw new Exception(String.Format("SKPixmap.Encode failed to {0}", tempFile));
                    }
                }
            }

            // The client receives the PNG through the host's static file result, with the file
            // opened for shared reading.
            return resultFactory.GetStaticFileResult(fullRequest, tempFile, FileShareMode.Read);
        }
    }
}
