// The start: does the host's part for the plug-in, on the host stand-in in stubs/MediaBrowser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoverArt;
using CoverArt.API;
using MediaBrowser.Common.Configuration;
using MediaBrowser.Common.Security;
using MediaBrowser.Controller;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Net;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.IO;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Services;

/// <summary>
/// The host's services rooted at one data folder, with the plug-in loaded, started and its image
/// enhancers registered with the image pipeline.
/// </summary>
public class ExampleHost
{
    public ImageProcessor ImageProcessor { get; private set; }
    public Plugin Plugin { get; private set; }

    /// <summary>
    /// Order matters here. The plug-in is built before the entry point because Run reads
    /// Plugin.Instance. Run must finish before AddParts and before any Enhance or Get, since both
    /// reach the CoverArtImageProcessor that Run sets.
    /// </summary>
    public static ExampleHost Start(string dataFolder, string encoderName)
    {
        var paths = new ApplicationPaths(dataFolder);
        var host = new ExampleHost { ImageProcessor = new ImageProcessor(paths) };
        host.Plugin = new Plugin(paths, host.ImageProcessor);
        // Writes the configuration only when no file exists, so a first run leaves a default file
        // and later runs keep any edits.
        if (!File.Exists(host.Plugin.ConfigurationFilePath))
        {
            host.Plugin.SaveConfiguration();
        }
        var appHost = new ServerApplicationHost();
        appHost.Plugins.Add(host.Plugin);
        // The constructor stores the entry point in ServerEntryPoint.Instance. Run then extracts
        // resources and picks Skia only when encoderName is exactly "Skia".
        new ServerEntryPoint(new ConsoleLogger(), new FileSystem(), paths, appHost, host.ImageProcessor, new ImageEncoder(encoderName), new SecurityManager()).Run();
        // Registers one instance of every concrete IImageEnhancer in the plug-in assembly, each
        // given this processor; the first supporting one in this list wins.
        host.ImageProcessor.AddParts(typeof(Plugin).Assembly);
        return host;
    }

    /// <summary>The path of the enhanced image, or null when no enhancer takes the item's image.</summary>
    public Task<string> Enhance(BaseItem item, ImageType imageType)
    {
        // Support is checked first because GetEnhancedImagePath returns the unchanged input path
        // when no enhancer applies, and that would look like a result. The image index is always
        // 0.
        return ImageProcessor.GetSupportedEnhancer(item, imageType) == null ? Task.FromResult<string>(null) : ImageProcessor.GetEnhancedImagePath(item, imageType, 0);
    }

    /// <summary>Hands the request to the plug-in's service as the host's router does.</summary>
    public async Task<string> Get(ImageRequest request)
    {
        var service = new CoverArtService(new HttpResultFactory()) { Request = new HttpRequest() };
        return ((StaticFileResult)await service.Get(request)).Path;
    }

    /// <summary>A library item of the stand-in class of that name, e.g. Movie or BoxSet.</summary>
    public static BaseItem CreateItem(string itemType)
    {
        // The exact, case-sensitive class name is looked up in BaseItem's assembly; Single throws
        // when nothing matches, so "movie" fails where "Movie" works.
        var type = typeof(BaseItem).Assembly.GetTypes().Single(t => t.Name == itemType && typeof(BaseItem).IsAssignableFrom(t));
        return (BaseItem)Activator.CreateInstance(type);
    }

    /// <summary>Sets a property from its text: numbers, enums, and comma-separated lists.</summary>
    public static void Set(object target, string name, string value)
    {
        var property = target.GetType().GetProperty(name) ?? throw new ArgumentException("Unknown setting " + name);
        // Unwrapping lets int? and Video3DFormat? parse like int and the enum; Convert.ChangeType
        // cannot target a Nullable type.
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        // Enum names are case-sensitive, and string[] values split on commas without trimming
        // (Tags=a,b gives "a" and "b"). Invariant culture makes numbers parse alike on every
        // locale.
        property.SetValue(target, type.IsEnum ? Enum.Parse(type, value)
            : type == typeof(string[]) ? value.Split(',')
            : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture));
    }
}

public static class Program
{
    private const string Usage = @"usage: <data folder> enhance <ItemType> <image> [Name=Value ...]
       <data folder> preview <ItemType> [Overlays=true] [Profile=<name>]
       <data folder> resource <name>
Encoder=Skia picks the Skia renderer. enhance also takes ImageType=Primary|Thumb|Banner, any item
property (Name, Path, DisplayMediaType, Container, Width, Height, IndexNumber, Video3DFormat, Tags=a,b),
Stream=Type=Video,Codec=h264,Width=1920 (any MediaStream property; repeatable), Version=<path> (another
media source) and Child=<image> (a child movie with that poster; repeatable).";

    public static async Task<int> Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        // Options follow the positional arguments: four for enhance (folder, command, item type,
        // image) and three otherwise. Each option splits at its first '=' only, so
        // Stream=Type=Video,Codec=h264 gives "Stream" and "Type=Video,Codec=h264".
        var options = args.Skip(args[1] == "enhance" ? 4 : 3).Select(a => a.Split(new[] { '=' }, 2)).ToList();
        // The last occurrence wins, so Profile=a Profile=b gives "b"; a missing name gives the
        // fallback.
        string Option(string name, string fallback) => options.LastOrDefault(o => o[0] == name)?[1] ?? fallback;

        // The host starts before the command is checked, so even an unknown command writes the
        // configuration and extracts resources.
        var host = ExampleHost.Start(args[0], Option("Encoder", "NetVips"));
        switch (args[1])
        {
            case "enhance":
                if (args.Length < 4)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                var item = ExampleHost.CreateItem(args[2]);
                var imageType = Enum.Parse<ImageType>(Option("ImageType", "Primary"));
                item.Name = Path.GetFileNameWithoutExtension(args[3]);
                item.SetImagePath(imageType, Path.GetFullPath(args[3]));
                // Children get rising production years in argument order (three Child options give
                // 2000, 2001 and 2002), so sorting by ProductionYear keeps the order given.
                var year = 2000;
                // Encoder and ImageType were already read, and the default case would throw on
                // them because items have no such properties.
                foreach (var option in options.Where(o => o[0] != "Encoder" && o[0] != "ImageType"))
                {
                    switch (option[0])
                    {
                        // The cast throws unless the item is a Video. Each pair is set by name on
                        // the new stream, for example Width=1920 into its int? property.
                        case "Stream":
                            var stream = new MediaStream();
                            foreach (var pair in option[1].Split(',').Select(p => p.Split(new[] { '=' }, 2)))
                            {
                                ExampleHost.Set(stream, pair[0], pair[1]);
                            }
                            ((Video)item).MediaStreams.Add(stream);
                            break;
                        // Adds another media source with no streams; GetMediaSources lists the
                        // item first, then each version.
                        case "Version":
                            ((Video)item).AlternateVersions.Add(new Video { Path = option[1] });
                            break;
                        // The item must be a Folder such as BoxSet or Series, or the cast throws.
                        case "Child":
                            var child = new Movie { Name = Path.GetFileNameWithoutExtension(option[1]), ProductionYear = year++ };
                            child.SetImagePath(ImageType.Primary, Path.GetFullPath(option[1]));
                            ((Folder)item).Children.Add(child);
                            break;
                        default:
                            ExampleHost.Set(item, option[0], option[1]);
                            break;
                    }
                }
                var enhanced = await host.Enhance(item, imageType);
                Console.WriteLine(enhanced ?? $"no enhancer takes the {imageType} image of this {args[2]}");
                break;
            case "preview":
                // Overlays is on only for the exact text "true".
                Console.WriteLine(await host.Get(new ImageRequest { ImageType = "preview", ItemType = args[2], ProfileName = Option("Profile", "default"), Overlays = Option("Overlays", "false") == "true" }));
                break;
            case "resource":
                Console.WriteLine(await host.Get(new ImageRequest { ImageType = "resource", Path = args[2] }));
                break;
            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
        return 0;
    }
}
