/*
 * Starts the plug-in inside the host. The constructor keeps the host's services and publishes
 * itself in the static Instance, through which the enhancers and the web service reach the
 * renderer. Run must come after the plug-in object exists and before any image work. It extracts
 * the bundled resources into Plugin.Instance's folder, reads the registration state, and only then
 * sets CoverArtImageProcessor, which is null until that point.
 */
using System.IO;
using System.Linq;
using CoverArt.NetVips;
using CoverArt.Skia;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Security;
using MediaBrowser.Controller;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Plugins;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Logging;

namespace CoverArt
{
    /// <summary>
    /// Started by the host after the plug-in is loaded: extracts the bundled resources and picks
    /// the renderer that matches the host's image encoder.
    /// </summary>
    public class ServerEntryPoint : IServerEntryPoint
    {
        /// <summary>
        /// Manifest names carry this prefix, and stripping it gives the file name:
        /// "CoverArt.Resources.a.png" is written as "a.png".
        /// </summary>
        private const string ResourcePrefix = "CoverArt.Resources.";

        private readonly IImageProcessor _imageProcessor;
        private readonly IImageEncoder _imageEncoder;
        private readonly ISecurityManager _securityManager;

        public ServerEntryPoint(ILogManager logManager, IFileSystem fileSystem, IApplicationPaths applicationPaths, IServerApplicationHost applicationHost,
            IImageProcessor imageProcessor, IImageEncoder imageEncoder, ISecurityManager securityManager)
        {
            Logger = logManager.GetLogger("CoverArt");
            FileSystem = fileSystem;
            ApplicationPaths = applicationPaths;
            ApplicationHost = applicationHost;
            _imageProcessor = imageProcessor;
            _imageEncoder = imageEncoder;
            _securityManager = securityManager;
            // Set at construction, so every later call reaches the most recently built entry
            // point.
            Instance = this;
        }

        public static ServerEntryPoint Instance { get; private set; }

        public ILogger Logger { get; }

        public IFileSystem FileSystem { get; }

        public IApplicationPaths ApplicationPaths { get; }

        public IServerApplicationHost ApplicationHost { get; }

        public ICoverArtImageProcessor CoverArtImageProcessor { get; private set; }

        public bool Registered { get; private set; }

        public void Run()
        {
            ExtractResources();
            Registered = _securityManager.IsRegistered("CoverArt");

            // The comparison is exact and case-sensitive: only "Skia" selects Skia, and any other
            // encoder name falls back to NetVips.
            CoverArtImageProcessor = _imageEncoder.Name == "Skia"
                ? (ICoverArtImageProcessor)new SkiaCoverArtImageProcessor(FileSystem, ApplicationPaths, _imageProcessor, _imageEncoder)
                : new NetVipsCoverArtImageProcessor(FileSystem, ApplicationPaths, _imageProcessor, _imageEncoder);
            Logger.Info("CoverArt renders with {0}", CoverArtImageProcessor.GetType().Name);
        }

        /// <summary>
        /// Writes every embedded resource (art and fonts) into the plug-in's data folder.
        /// </summary>
        private void ExtractResources()
        {
            var assembly = GetType().Assembly;
            FileSystem.CreateDirectory(Plugin.Instance.ResourcesFolderPath);
            // Resource names without the prefix are skipped.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(ResourcePrefix)))
            {
                // File.Create replaces an existing file, so every start rewrites the extracted
                // files and discards changes made to them.
                using (var resource = assembly.GetManifestResourceStream(name))
                using (var file = File.Create(Path.Combine(Plugin.Instance.ResourcesFolderPath, name.Substring(ResourcePrefix.Length))))
                {
                    resource.CopyTo(file);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
