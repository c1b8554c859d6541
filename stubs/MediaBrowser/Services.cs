// Stand-in for the host's SDK: the services the host hands its plug-ins, doing their work with
// System.IO and the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Extensions;
using MediaBrowser.Common.Plugins;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Services;

namespace MediaBrowser.Model.Logging
{
    public interface ILogger
    {
        void Debug(string message, params object[] paramList);
        void Info(string message, params object[] paramList);
        void Warn(string message, params object[] paramList);
        void ErrorException(string message, Exception exception, params object[] paramList);
    }

    public interface ILogManager
    {
        ILogger GetLogger(string name);
    }

    /// <summary>Writes each line to the console's error stream.</summary>
    public class ConsoleLogger : ILogger, ILogManager
    {
        private readonly string _name;

        public ConsoleLogger(string name = "Host")
        {
            _name = name;
        }

        public ILogger GetLogger(string name) => new ConsoleLogger(name);

        public void Debug(string message, params object[] paramList) => Write("Debug", message, paramList);

        public void Info(string message, params object[] paramList) => Write("Info", message, paramList);

        public void Warn(string message, params object[] paramList) => Write("Warn", message, paramList);

        public void ErrorException(string message, Exception exception, params object[] paramList)
        {
            Write("Error", message + " " + exception, paramList);
        }

        private void Write(string level, string message, object[] paramList)
        {
            Console.Error.WriteLine($"{level} {_name}: {(paramList.Length > 0 ? string.Format(message, paramList) : message)}");
        }
    }
}

namespace MediaBrowser.Model.IO
{
    public interface IFileSystem
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        IEnumerable<string> GetFilePaths(string path, bool recursive);
        void CreateDirectory(string path);
        void CopyFile(string source, string target, bool overwrite);
        void DeleteFile(string path);
        string GetDirectoryName(string path);
    }

    public class FileSystem : IFileSystem
    {
        public bool FileExists(string path) => File.Exists(path);
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public IEnumerable<string> GetFilePaths(string path, bool recursive) =>
            Directory.EnumerateFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public void CopyFile(string source, string target, bool overwrite) => File.Copy(source, target, overwrite);
        public void DeleteFile(string path) => File.Delete(path);
        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);
    }
}

namespace MediaBrowser.Common.Configuration
{
    public interface IApplicationPaths
    {
        string PluginsPath { get; }
        string PluginConfigurationsPath { get; }
        string CachePath { get; }
        string TempDirectory { get; }
    }

    /// <summary>All folders lie under one root.</summary>
    public class ApplicationPaths : IApplicationPaths
    {
        private readonly string _root;

        public ApplicationPaths(string root)
        {
            _root = Path.GetFullPath(root);
        }

        public string PluginsPath => Path.Combine(_root, "plugins");
        public string PluginConfigurationsPath => Path.Combine(PluginsPath, "configurations");
        public string CachePath => Path.Combine(_root, "cache");
        public string TempDirectory => Path.Combine(_root, "temp");
    }
}

namespace MediaBrowser.Common.Plugins
{
    public interface IPlugin
    {
        string Name { get; }
    }

    /// <summary>
    /// The configuration is read on first use from "&lt;Name&gt;.xml" in the configurations folder, or
    /// is a new T when that file does not exist.
    /// </summary>
    public abstract class BasePlugin<T> : IPlugin where T : class, new()
    {
        private T _configuration;

        protected BasePlugin(IApplicationPaths applicationPaths)
        {
            ApplicationPaths = applicationPaths;
        }

        public abstract string Name { get; }
        protected IApplicationPaths ApplicationPaths { get; }
        public string DataFolderPath => Path.Combine(ApplicationPaths.PluginsPath, Name);
        public string ConfigurationFilePath => Path.Combine(ApplicationPaths.PluginConfigurationsPath, Name + ".xml");

        public T Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    if (File.Exists(ConfigurationFilePath))
                    {
                        using (var stream = File.OpenRead(ConfigurationFilePath))
                        {
                            _configuration = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                        }
                    }
                    else
                    {
                        _configuration = new T();
                    }
                }
                return _configuration;
            }
        }

        public void SaveConfiguration()
        {
            var configuration = Configuration;
            Directory.CreateDirectory(ApplicationPaths.PluginConfigurationsPath);
            using (var stream = File.Create(ConfigurationFilePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, configuration);
            }
        }
    }
}

namespace MediaBrowser.Common.Security
{
    public interface ISecurityManager
    {
        bool IsRegistered(string feature);
    }

    /// <summary>No registration service is reachable here: every feature is unregistered.</summary>
    public class SecurityManager : ISecurityManager
    {
        public bool IsRegistered(string feature) => false;
    }
}

namespace MediaBrowser.Controller
{
    public interface IServerApplicationHost
    {
        List<IPlugin> Plugins { get; }
    }

    public class ServerApplicationHost : IServerApplicationHost
    {
        public List<IPlugin> Plugins { get; } = new List<IPlugin>();
    }
}

namespace MediaBrowser.Controller.Plugins
{
    public interface IServerEntryPoint : IDisposable
    {
        void Run();
    }
}

namespace MediaBrowser.Controller.Drawing
{
    public interface IImageEncoder
    {
        string Name { get; }
    }

    public class ImageEncoder : IImageEncoder
    {
        public ImageEncoder(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface IImageEnhancer
    {
        bool Supports(BaseItem item, ImageType imageType);
        string GetConfigurationCacheKey(BaseItem item, ImageType imageType);
        Task EnhanceImageAsync(BaseItem item, string inputFile, string outputFile, ImageType imageType, int imageIndex);
    }

    public interface IImageProcessor
    {
        Task<string> GetEnhancedImagePath(BaseItem item, ImageType imageType, int imageIndex);
    }

    /// <summary>
    /// The host's image pipeline: the first registered enhancer that supports an item's image
    /// writes the enhanced copy into the cache, named from the input path and the enhancer's cache
    /// key, and that file is reused while both stay the same.
    /// </summary>
    public class ImageProcessor : IImageProcessor
    {
        private readonly IApplicationPaths _appPaths;

        public ImageProcessor(IApplicationPaths appPaths)
        {
            _appPaths = appPaths;
        }

        public List<IImageEnhancer> ImageEnhancers { get; } = new List<IImageEnhancer>();

        /// <summary>Creates and registers every image enhancer the assembly holds, as the host does at start.</summary>
        public void AddParts(Assembly assembly)
        {
            // Each enhancer is built here with this processor as its only constructor argument,
            // whereas the host's container supplies whatever constructor parameters an enhancer
            // declares.
            ImageEnhancers.AddRange(assembly.GetTypes()
                .Where(t => typeof(IImageEnhancer).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IImageEnhancer)Activator.CreateInstance(t, this)));
        }

        public IImageEnhancer GetSupportedEnhancer(BaseItem item, ImageType imageType)
        {
            // Only the first supporting enhancer runs in this stub, unlike the host's pipeline,
            // which runs every supporting enhancer in priority order and feeds each one the
            // previous one's output.
            return ImageEnhancers.FirstOrDefault(e => e.Supports(item, imageType));
        }

        public async Task<string> GetEnhancedImagePath(BaseItem item, ImageType imageType, int imageIndex)
        {
            var inputPath = item.GetImagePath(imageType);
            var enhancer = GetSupportedEnhancer(item, imageType);
            if (enhancer == null)
            {
                return inputPath;
            }

            var key = (item.Id.ToString() + inputPath + File.GetLastWriteTimeUtc(inputPath).Ticks + enhancer.GetConfigurationCacheKey(item, imageType) + imageIndex).GetMD5().ToString("N");
            var outputPath = Path.Combine(_appPaths.CachePath, "enhanced-images", key + ".png");
            if (!File.Exists(outputPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                await enhancer.EnhanceImageAsync(item, inputPath, outputPath, imageType, imageIndex).ConfigureAwait(false);
            }
            return outputPath;
        }
    }
}

namespace MediaBrowser.Controller.Net
{
    public interface IHttpResultFactory
    {
        Task<object> GetStaticFileResult(IRequest request, string path, FileShareMode fileShareMode);
    }

    /// <summary>A file the host's web server sends back as it is.</summary>
    public class StaticFileResult
    {
        public string Path { get; set; }
        public string ContentType { get; set; }
    }

    public class HttpResultFactory : IHttpResultFactory
    {
        public Task<object> GetStaticFileResult(IRequest request, string path, FileShareMode fileShareMode)
        {
            var contentType = "image/" + System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            return Task.FromResult<object>(new StaticFileResult { Path = path, ContentType = contentType });
        }
    }
}

namespace MediaBrowser.Model.Services
{
    public interface IRequest { }

    /// <summary>The request the host's router hands a service.</summary>
    public class HttpRequest : IRequest { }

    public interface IService { }

    public interface IRequiresRequest
    {
        IRequest Request { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; }
        public string Verbs { get; }
    }
}

namespace MediaBrowser.Controller.MediaEncoding
{
    /// <summary>The plug-in names this namespace and calls nothing from it.</summary>
    public interface IMediaEncoder { }
}

namespace MediaBrowser.Controller.Library
{
    /// <summary>The plug-in names this namespace and calls nothing from it.</summary>
    public interface ILibraryManager { }
}
