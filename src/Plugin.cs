using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CoverArt.Configuration;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Plugins;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;

namespace CoverArt
{
    /// <summary>
    /// The plug-in as the host loads it. Its configuration is the host's XML file for the plug-in,
    /// and its bundled resources are extracted into its data folder by ServerEntryPoint.Run.
    /// </summary>
    public class Plugin : BasePlugin<PluginConfiguration>
    {
        private readonly IApplicationPaths _appPaths;
        private readonly IImageProcessor _imageProcessor;

        public Plugin(IApplicationPaths applicationPaths, IImageProcessor imageProcessor)
            : base(applicationPaths)
        {
            _appPaths = applicationPaths;
            _imageProcessor = imageProcessor;
            Instance = this;
        }

        public override string Name => "CoverArt";

        public static Plugin Instance { get; private set; }

        public static PluginConfiguration Config => Instance.Configuration;

        /// <summary>
        /// Raised whenever the built-in overlay art changes, so cached images with overlays are
        /// redrawn.
        /// </summary>
        public static string OverlayChangeRev = "1";

        public string ResourcesFolderPath => Path.Combine(DataFolderPath, "Resources");

        public string GetExtractedResourceFilePath(string name)
        {
            return Path.Combine(ResourcesFolderPath, name + ".png");
        }

        public string GetExtractedFontFilePath(string fontFile)
        {
            return Path.Combine(ResourcesFolderPath, fontFile);
        }

        public string GetResourceCachePath(string folder, string name)
        {
            return Path.Combine(_appPaths.CachePath, Name, folder, name + ".png");
        }

        public string GetTempDirectory()
        {
            return _appPaths.TempDirectory;
        }

        /// <summary>
        /// The path of the item's image as the host's image pipeline enhances it.
        /// </summary>
        public Task<string> GetEnhanceImageAsync(BaseItem item, ImageType imageType, CancellationToken cancellationToken)
        {
            return _imageProcessor.GetEnhancedImagePath(item, imageType, 0);
        }

        /// <summary>
        /// The media type text the host keeps for the item, e.g. "Blu-ray" or "SnesGame"; null for
        /// a null item or when it has none.
        /// </summary>
        public static string GetDisplayMediaType(BaseItem item)
        {
            return string.IsNullOrEmpty(item?.DisplayMediaType) ? null : item.DisplayMediaType;
        }

        /// <summary>
        /// The plug-in's version, so images are drawn anew after an update.
        /// </summary>
        public static string LogicVersion(BaseItem item)
        {
            return typeof(Plugin).Assembly.GetName().Version.ToString();
        }
    }
}
