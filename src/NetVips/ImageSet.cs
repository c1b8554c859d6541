/*
 * Builds, caches and hands out cover-art frame images with NetVips. LoadInfo picks a layout and a
 * factory table from the set's name; the table maps a type key such as "BD" or "Season" to a
 * recipe. GetFrameFile runs the matching recipe once, writes the result to the resource cache and
 * returns its path on later calls. Recipes load a pre-made frame resource, choose its colour
 * variant by appending a ColorShift hash to the resource name, and lay a logo resource or rendered
 * text over it. GetSavedWand keeps intermediate composites on disk under an MD5 of their inputs,
 * and FileLock serializes the disk builds in both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoverArt.Drawing;
using CoverArt.Entities;
using MediaBrowser.Common.Extensions;
using MediaBrowser.Model.Logging;
using NetVips;
using static NetVips.Enums;

namespace CoverArt.NetVips
{
    /// <summary>
    /// A frame set for one style name. Instances made with the name-and-rotation constructor are
    /// set up by LoadInfo. The parameterless constructor assigns no layout properties and leaves
    /// the factory table empty.
    /// </summary>
    public class ImageSet : BaseImageSet
    {
        /// <summary>
        /// Maps a frame type key, such as "BD", "default", "Banner" or "Folder", to a factory that
        /// builds that frame. LoadInfo replaces this empty table with one of the static tables or
        /// an inline one. GetFrameFile looks keys up here, falls back to "default", and runs a
        /// factory only when its file is first needed.
        /// </summary>
        private Dictionary<string, Func<Image>> _frameFactories = new Dictionary<string, Func<Image>>();

        /// <summary>
        /// Name must be set before LoadInfo runs, because LoadInfo switches on it to choose the
        /// layout and factory table. Rotation is only stored.
        /// </summary>
        public ImageSet(string name, int rotation)
        {
            Name = name;
            Rotation = rotation;
            // LoadInfo turns a null or empty name into "Case", so Name can differ from the
            // argument after this call.
            LoadInfo();
        }
        /// <summary>
        /// LoadInfo is not run here, so Name, Rotation and the layout properties keep their
        /// defaults and _frameFactories stays empty.
        /// </summary>
        public ImageSet()
        {
        }

        /// <summary>
        /// Resolves a name through CreateImage. Names listed in its switch are composed and
        /// disk-cached through GetCase; any other name loads the extracted resource of that name.
        /// For example, "BdSideCase" becomes the BD-coloured SideCase frame with sc_bdlogo laid
        /// over it, while "ClearCase" is loaded unchanged.
        /// </summary>
        private static Image GetDynamicResource(string name)
        {
            return CreateImage(name);
        }
        /// <summary>
        /// Loads an extracted plugin resource by name straight from its file path, with no
        /// compositing and no caching in this class. Colour-suffixed frames and logo overlays are
        /// all read this way, so each such name needs a matching extracted file.
        /// </summary>
        private static Image GetCachedResource(string name)
        {
            return Image.NewFromFile(Plugin.Instance.GetExtractedResourceFilePath(name));
        }
        /// <summary>
        /// Guards the check-then-write steps in GetSavedWand and GetFrameFile, so two threads never
        /// build the same cache file at once. C# locks are re-entrant on one thread. A GetFrameFile
        /// factory that calls GetCase, and through it GetSavedWand, while holding this lock
        /// therefore takes it again without blocking.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Builds a bare frame with no colour shift and no logo. The factory passes an empty logo
        /// name to the string overload of CreateCase, which then skips the overlay. The cache key
        /// is the frame name itself in the "case" folder; GetCase("flatcase") stores to the cache
        /// path for ("case", "flatcase").
        /// </summary>
        protected static Image GetCase(string baseCase)
        {
            return GetSavedWand(Plugin.Instance.GetResourceCachePath("case", baseCase), () => CreateCase(baseCase, null, string.Empty));
        }

        /// <summary>
        /// Builds a frame with a logo made at run time, in this file always text from DrawText. The
        /// cache file is named by caseName plus an MD5 over baseCase, the colour hash and logoKey;
        /// the logo image is not part of the key. Entries that draw different text must therefore
        /// differ in caseName, colour or logoKey. "MPEG" and "MP4" both use "MPGMetroCase" with no
        /// colour, so they pass different logoKeys, "MPEG" and "MP4".
        /// </summary>
        protected static Image GetCase(string caseName, string baseCase, ColorShift colorShift,
            Func<Image> logoFactory, string logoKey = "dynamiclogo")
        {
            // A null shift adds an empty string, so an uncoloured case hashes only baseCase and
            // the logo key.
            var color = colorShift == null ? string.Empty : colorShift.GetHash();
            // The strings are joined with no separator before hashing. Example: baseCase "mframe",
            // no colour and logoKey "dynamiclogo" hash the string "mframedynamiclogo"; the digest
            // is formatted with "N" to form the file name.
            var md5 = (baseCase + color + logoKey).GetMD5().ToString("N");
            // The file goes in the folder named by caseName, such as "HevcMetroCase", not the
            // shared "case" folder used by the other overloads.
            return GetSavedWand(Plugin.Instance.GetResourceCachePath(caseName, md5),
                                       () =>
                                       {
                                           // This lambda runs only in GetSavedWand's build branch,
                                           // so the logo is rendered only when the cache file is
                                           // missing. The using block disposes the logo after
                                           // CreateCase returns.
                                           using (var logo = logoFactory())
                                           {
                                               // Passes a null logger to the Image overload of
                                               // CreateCase, which draws the logo across the full
                                               // frame rectangle.
                                               return CreateCase(baseCase, colorShift, logo, null);
                                           }
                                       });
        }

        /// <summary>
        /// Builds a frame with a logo that is itself an extracted resource. It is cached in the
        /// "case" folder under an MD5 of baseCase, the colour hash and the logo name, so each
        /// distinct combination gets its own file. Example: ("c3d_case", null, "dvdlogo") hashes
        /// "c3d_casedvdlogo".
        /// </summary>
        protected static Image GetCase(string baseCase, ColorShift colorShift, string logo)
        {
            var color = colorShift == null ? string.Empty : colorShift.GetHash();
            var md5 = (baseCase + color + logo).GetMD5().ToString("N");
            return GetSavedWand(Plugin.Instance.GetResourceCachePath("case", md5),
                                () =>
                                {
                                    // Runs only on a cache miss. It loads the frame,
                                    // colour-suffixed when a shift is given, and composites the
                                    // logo resource over it at the origin.
                                    return CreateCase(baseCase, colorShift, logo);
                                });
        }

        /// <summary>
        /// Returns a composed image from its disk cache, building it first when the file is
        /// missing. The existence check is repeated inside FileLock, so a thread that waited on the
        /// lock reuses the file the first thread wrote instead of building it again. The factory
        /// runs while the lock is held, so disk cache builds are serialized.
        /// </summary>
        private static Image GetSavedWand(string path, Func<Image> factory)
        {
            // Without taking the lock, a caller whose file already exists goes straight to loading
            // it at the end of the method.
            if (!ServerEntryPoint.Instance.FileSystem.FileExists(path))
            {
                lock (FileLock)
                {
                    if (!ServerEntryPoint.Instance.FileSystem.FileExists(path))
                    {
                        // The temp file gets a fresh GUID name but keeps the target's extension,
                        // because NetVips chooses the save format from the file suffix.
                        var pathTemp = Path.Combine(Plugin.Instance.GetTempDirectory(),
                            Guid.NewGuid() + Path.GetExtension(path));
                        // Both the temp folder and the target folder are created before writing;
                        // the target folder must exist for the copy below.
                        ServerEntryPoint.Instance.FileSystem.CreateDirectory(Path.GetDirectoryName(pathTemp));
                        ServerEntryPoint.Instance.FileSystem.CreateDirectory(Path.GetDirectoryName(path));
                        // The factory's image is disposed right after it is saved. The caller gets
                        // a new image read back from the written file.
                        using (var wand = factory())
                        {
                            wand.WriteToFile(pathTemp);
                        }
                        try
                        {
                            // The copy never overwrites an existing file (third argument false).
                            // Any exception is caught and ignored, so a failed copy leaves no
                            // cache file, and the next call builds the image again.
                            ServerEntryPoint.Instance.FileSystem.CopyFile(pathTemp, path, false);
                        }
                        catch (Exception)
                        {
                        }
                        // On a first build the image is read from the temp file into memory and the
                        // temp file is deleted. The caller still gets the image even when the copy
                        // above failed.
                        var image = Image.NewFromBuffer(File.ReadAllBytes(pathTemp));
                        ServerEntryPoint.Instance.FileSystem.DeleteFile(pathTemp);
                        // Returns while still inside the lock. The load-from-path line below runs
                        // only when the file already existed at one of the two checks.
                        return image;
                    }
                }
            }
            // Loads the cached file by path. This is reached on the unlocked fast path, or when
            // the locked re-check finds that another thread has already written the file.
            return Image.NewFromFile(path);
        }

        /// <summary>
        /// In-memory image cache keyed by caller-chosen strings and filled only by GetCachedWand.
        /// Nothing in this class removes entries, and the stored instances are never returned
        /// directly.
        /// </summary>
        private static Dictionary<string, Image> Cache = new Dictionary<string, Image>();

        /// <summary>
        /// Guards Cache. Both the lookup and the factory call run under it.
        /// </summary>
        private static object cacheLock = new object();

        /// <summary>
        /// Returns a Copy() of the image cached under key, creating and storing it on the first
        /// request. The factory runs inside the lock, so two threads asking for the same key run it
        /// only once. If the factory throws, nothing is stored and the next call tries again.
        /// Disposing the returned object leaves the instance kept in Cache alone.
        /// </summary>
        public static Image GetCachedWand(string key, Func<Image> factory)
        {
            lock (cacheLock)
            {
                if (Cache.TryGetValue(key, out var wand))
                {
                    return wand.Copy();
                }

                wand = factory();
                // Add cannot meet an existing key here, because the lookup above ran under the
                // same lock.
                Cache.Add(key, wand);

                return wand.Copy();
            }
        }

        /// <summary>
        /// Maps a composite name to its recipe: a frame resource, an optional colour shift and a
        /// logo resource. Every composed case goes through the three-argument GetCase, so it is
        /// built once and then read from the disk cache. Names missing from the switch load the
        /// resource of the same name unchanged.
        /// </summary>
        private static Image CreateImage(string name)
        {
            // Side-case entries use the "SideCase" frame with sc_-prefixed logos. The 3D entries
            // use the "c3d_case" or "spine_case" frame with the plain logo names.
            switch (name)
            {
                //composited
                case "BdSideCase":
                    // Example: GetFrame("SideCase", BDColor) loads the resource "SideCase_"
                    // followed by BDColor's hash, and sc_bdlogo is then composited at 0,0.
                    return GetCase("SideCase", BDColor, "sc_bdlogo");
                case "UhdSideCase":
                    return GetCase("SideCase", null, "sc_uhdlogo");
                case "HevcSideCase":
                    return GetCase("SideCase", null, "sc_hevclogo");
                case "H264SideCase":
                    return GetCase("SideCase", BDColor, "sc_h264logo");
                case "WmvSideCase":
                    return GetCase("SideCase",
                                   WMVColor, "sc_wmvlogo");
                case "DvdSideCase":
                    return GetCase("SideCase", null, "sc_dvdlogo");
                case "HddvdSideCase":
                    // An inline ColorShift works like the named colours: its hash picks the frame
                    // file. A frame resource with that suffix must therefore exist for each
                    // distinct set of shift values.
                    return GetCase("SideCase", new ColorShift {RedShift = 0.3311558f}, "sc_hddvdlogo");
                case "HdSideCase":
                    return GetCase("SideCase", BDColor, "sc_hdlogo");
                case "DivxSideCase":
                    return GetCase("SideCase", BDColor, "sc_divxlogo");
                case "XvidSideCase":
                    return GetCase("SideCase", XvidColor, "sc_xvidlogo");
                case "MkvSideCase":
                    return GetCase("SideCase", BDColor, "sc_mkvlogo");
                case "MpegSideCase":
                    return GetCase("SideCase", null, "sc_mpglogo");
                case "AviSideCase":
                    return GetCase("SideCase",
                                   AVIColor, "sc_avilogo");
                case "DvSideCase":
                    return GetCase("SideCase", DVColor, "sc_dvlogo");
                case "MovSideCase":
                    return GetCase("SideCase",
                                   BDColor, "sc_movlogo");

                //Addition
                case "SeasonSideCase":
                    return GetCase("SideCase", TVColor, "sc_seasonlogo");
                case "SeriesSideCase":
                    return GetCase("SideCase", TVColor, "sc_serieslogo");
                case "SpecialsSideCase":
                    return GetCase("SideCase", TVColor, "sc_specialslogo");
                case "TrailerSideCase":
                    return GetCase("SideCase", TrailerColor, "sc_trailerlogo");
                case "BoxsetSideCase":
                    return GetCase("SideCase", BoxSetColor, "sc_boxsetlogo");
                case "GameSideCase":
                    return GetCase("SideCase", null, "sc_gamelogo");
                case "GamesSideCase":
                    return GetCase("SideCase", null, "sc_gameslogo");
                case "NesSideCase":
                    return GetCase("SideCase", null, "sc_neslogo");

                // 3D Covers
                case "HDDVDCase3D":
                    // The 3D cases use the logo names without the sc_ prefix of the side-case
                    // group, on the "c3d_case" frame.
                    return GetCase("c3d_case", new ColorShift { RedShift = 0.3311558f }, "hddvdlogo");
                case "DvdCase3D":
                    return GetCase("c3d_case", null, "dvdlogo");
                case "BdCase3D":
                    return GetCase("c3d_case", BDColor, "bdlogo");
                case "UhdCase3D":
                    return GetCase("c3d_case", null, "4kuhdlogo");
                case "HevcCase3D":
                    return GetCase("c3d_case", null, "hevclogo");
                case "SeasonCase3D":
                    return GetCase("c3d_case", TVColor, "seasonlogo");
                case "SeriesCase3D":
                    return GetCase("c3d_case", TVColor, "tvserieslogo");
                case "SpecialsCase3D":
                    return GetCase("c3d_case", TVColor, "specialslogo");
                case "TrailerCase3D":
                    return GetCase("c3d_case", TrailerColor, "trailerlogo");
                case "BoxsetCase3D":
                    return GetCase("c3d_case", BoxSetColor, "boxsetlogo");
                case "DivxCase3D":
                    return GetCase("c3d_case", BDColor, "divxlogo");
                case "MovCase3D":
                    return GetCase("c3d_case", BDColor, "movlogo");
                case "XvidCase3D":
                    return GetCase("c3d_case", new ColorShift {GreenShift = 0.125f, BlueShift = 0.32f}, "xvidlogo");
                case "H264Case3D":
                    return GetCase("c3d_case", BDColor, "h264logo");
                case "MkvCase3D":
                    return GetCase("c3d_case", BDColor, "mkvlogo");
                case "MpegCase3D":
                    return GetCase("c3d_case", null, "mpglogo");
                case "AviCase3D":
                    return GetCase("c3d_case",
                                   AVIColor, "avilogo");
                case "WmvCase3D":
                    return GetCase("c3d_case",
                                   WMVColor, "wmvlogo");
                case "DvCase3D":
                    return GetCase("c3d_case", DVColor, "dvlogo");
                case "StdSpineCase3D":
                    // The standard spine is returned as the raw resource, not passed through
                    // GetCase, so no file is written to the case cache for it.
                    return GetCachedResource("spine_case");
                case "HDDVDSpineCase3D":
                    return GetCase("spine_case", new ColorShift { RedShift = 0.3311558f }, "hddvdlogo");
                case "DvdSpineCase3D":
                    return GetCase("spine_case", null, "dvdlogo");
                case "BdSpineCase3D":
                    return GetCase("spine_case", BDColor, "bdlogo");
                case "UhdSpineCase3D":
                    return GetCase("spine_case", null, "4kuhdlogo");
                case "HevcSpineCase3D":
                    return GetCase("spine_case", null, "hevclogo");
                case "SeasonSpineCase3D":
                    return GetCase("spine_case", TVColor, "seasonlogo");
                case "SeriesSpineCase3D":
                    return GetCase("spine_case", TVColor, "tvserieslogo");
                case "SpecialsSpineCase3D":
                    return GetCase("spine_case", TVColor, "specialslogo");
                case "TrailerSpineCase3D":
                    return GetCase("spine_case", TrailerColor, "trailerlogo");
                case "BoxsetSpineCase3D":
                    return GetCase("spine_case", BoxSetColor, "boxsetlogo");
                case "DivxSpineCase3D":
                    return GetCase("spine_case", BDColor, "divxlogo");
                case "MovSpineCase3D":
                    return GetCase("spine_case", BDColor, "movlogo");
                case "XvidSpineCase3D":
                    return GetCase("spine_case", new ColorShift {GreenShift = 0.125f, BlueShift = 0.32f}, "xvidlogo");
                case "H264SpineCase3D":
                    return GetCase("spine_case", BDColor, "h264logo");
                case "MkvSpineCase3D":
                    return GetCase("spine_case", BDColor, "mkvlogo");
                case "MpegSpineCase3D":
                    return GetCase("spine_case", null, "mpglogo");
                case "AviSpineCase3D":
                    return GetCase("spine_case",
                                   AVIColor, "avilogo");
                case "WmvSpineCase3D":
                    return GetCase("spine_case",
                                   WMVColor, "wmvlogo");
                case "DvSpineCase3D":
                    return GetCase("spine_case", DVColor, "dvlogo");
                // Recolours the DiamondNS frame and overlays BlankOverlay. The "Sapphire" sets in
                // LoadInfo reach this case through GetDynamicResource.
                case "Sapphire":
                    return GetCase("DiamondNS", new ColorShift {GreenShift = 0.125f, BlueShift = 0.32f}, "BlankOverlay");
            }

            // Fallback for every unlisted name, including the bare frames that the tables request
            // by name: "SideCase", "c3d_case", "OpenCase", "ClearCase", "Blank", "BlankOverlay"
            // and "DiamondNS".
            return GetCachedResource(name);
        }

        // external, composited
        protected static Dictionary<string, Func<Image>> InternalMetroCase
        {
            // Each read builds a new dictionary, so a set that stores it and later adds "Folder"
            // changes only its own copy. Most entries draw their label at run time with DrawText,
            // using MetroTextRectangle and MetroFont, and cache the result through the
            // five-argument GetCase.
            get
            {
                // A key missing here falls back to "default" in GetFrameFile. "M2TS" reuses the BD
                // recipe. "Remote" draws the same "Trailer" text under the same caseName as
                // "Trailer" but uses RemoteColor, so the two cache files differ only through the
                // colour hash. "Season" lays the "Blank" resource over the TV-coloured frame.
                return new Dictionary<string, Func<Image>>()
                {
                    {"default", () => GetCase("mframe")},

                    {"BD", () => GetCase("mframe", BDColor, "mbdlogo")},
                    {"UHD", () => GetCase("mframe", null, "m4kuhdlogo")},
                    {"HEVC", () => GetCase("HevcMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "HEVC" , MetroFont) , "dynamiclogo")},
                    {"DVD", () => GetCase("mframe", null, "mdvdlogo")},
                    {"MKV", () => GetCase("MKVMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "MKV" , MetroFont) , "dynamiclogo")},
                    {"WMV", () => GetCase("WMVMetroCase", "mframe", WMVColor, () => DrawText(MetroTextRectangle , "WMV" , MetroFont) , "dynamiclogo")},
                    {"AVI", () => GetCase("AVIMetroCase", "mframe", AVIColor, () => DrawText(MetroTextRectangle , "AVI" , MetroFont) , "dynamiclogo")},
                    {"DVRMS", () => GetCase("DVMetroCase", "mframe", DVColor, () => DrawText(MetroTextRectangle , "D-Video" , MetroFont) , "dynamiclogo")},
                    {"H264", () => GetCase("H264MetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "H-264" , MetroFont) , "dynamiclogo")},
                    {"H265", () => GetCase("H265MetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "H-265" , MetroFont) , "dynamiclogo")},
                    {"MPEG", () => GetCase("MPGMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "MPEG" , MetroFont) , "MPEG")},
                    {"M2TS", () => GetCase("mframe", BDColor, "mbdlogo")},
                    {"MP4", () => GetCase("MPGMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "MP4" , MetroFont) , "MP4")},
                    {"DIVX", () => GetCase("DIVXMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "Divx" , MetroFont) , "dynamiclogo")},
                    {"MOV", () => GetCase("MOVCMetroase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "Mov" , MetroFont) , "dynamiclogo")},
                    {"XVID", () => GetCase("XVIDMetroCase", "mframe", XvidColor, () => DrawText(MetroTextRectangle , "Xvid" , MetroFont) , "dynamiclogo")},
                    {"HD", () => GetCase("HDMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle , "HD" , MetroFont) , "dynamiclogo")},
                    {"SD", () => GetCase("SDMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "SD" , MetroFont) , "dynamiclogo")},

                    {"Season", () => GetCase("mframe", TVColor, "Blank")},
                    {"Series", () => GetCase("SeriesMetroCase", "mframe", TVColor, () => DrawText(MetroTextRectangle ,"TV Series" , MetroFont) , "dynamiclogo")},
                    {"Specials", () => GetCase("SpecialsMetroCase", "mframe", TVColor, () => DrawText(MetroTextRectangle ,"Specials",MetroFont) , "dynamiclogo")},
                    {"Trailer", () => GetCase("TrailerMetroCase", "mframe", TrailerColor, () => DrawText(MetroTextRectangle ,"Trailer",MetroFont) , "dynamiclogo")},
                    {"Remote", () => GetCase("TrailerMetroCase", "mframe", RemoteColor, () => DrawText(MetroTextRectangle ,"Trailer",MetroFont) , "dynamiclogo")},
                    {"BoxSet", () => GetCase("BoxsetMetroCase", "mframe", BoxSetColor, () => DrawText(MetroTextRectangle ,"Box Set",MetroFont) , "dynamiclogo")},
                    {"Game", () => GetCase("GameMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "Game" , MetroFont) , "dynamiclogo")},
                    {"XBOX", () => GetCase("XBOXMetroCase", "mframe", new ColorShift { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, () => DrawText(MetroTextRectangle, "XBox", MetroFont), "dynamiclogo")},
                    {"Wii", () => GetCase("WiiMetroCase", "mframe", new ColorShift { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, () => DrawText(MetroTextRectangle, "Wii", MetroFont), "dynamiclogo")},
                    {"PS1", () => GetCase("PS1MetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "PlayStation" , MetroFont) , "dynamiclogo")},
                    {"PS2", () => GetCase("PS2MetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "PlayStation 2" , MetroFont) , "dynamiclogo")},
                    {"PSP", () => GetCase("PSPMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "PSP" , MetroFont) , "dynamiclogo")},
                    {"ATARI", () => GetCase("ATARIMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "Atari" , MetroFont) , "dynamiclogo")},
                    {"NES", () => GetCase("NESMetroCase", "mframe", new ColorShift { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, () => DrawText(MetroTextRectangle, "Nintendo", MetroFont), "dynamiclogo")},
                    {"SNES", () => GetCase("SNESMetroCase", "mframe", new ColorShift { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, () => DrawText(MetroTextRectangle, "S-NES", MetroFont), "dynamiclogo")},
                    {"SEGA", () => GetCase("SEGAMetroCase", "mframe", new ColorShift { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, () => DrawText(MetroTextRectangle, "Sega", MetroFont), "dynamiclogo")},
                    {"PC", () => GetCase("PCMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "PC Game", MetroFont), "dynamiclogo")},
                    {"Offline", () => GetCase("OLMetroCase", "mframe", null, () => DrawText(MetroTextRectangle , "Off-Line", MetroFont), "dynamiclogo")},
                    {"Banner", () => GetCachedResource("DiamondBanner")}
                };
            }
        }

        // internal, composited
        protected static Dictionary<string, Func<Image>> InternalFlatCase
        {
            // Same key set as InternalCase, but on the "flatcase" frame. Every entry except
            // "default" (a bare frame through the one-argument GetCase) and "Banner" (a raw
            // resource) is composed by the three-argument GetCase.
            get
            {
                // Aliases share their recipes, so they also share cache files. "M2TS" builds
                // exactly the BD image and "MP4" the MPEG one, because the MD5 is computed from
                // the same frame, colour and logo strings.
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetCase("flatcase")},
                               {"BD", () => GetCase("flatcase", BDColor, "bdlogo")},
                               {"UHD", () => GetCase("flatcase", null, "4kuhdlogo")},
                               {"HEVC", () => GetCase("flatcase", null, "hevclogo")},
                               {"DVD", () => GetCase("flatcase", null, "dvdlogo")},
                               {"MKV", () => GetCase("flatcase", BDColor, "mkvlogo")},
                               {"WMV", () => GetCase("flatcase", WMVColor, "wmvlogo")},
                               {"AVI", () => GetCase("flatcase", AVIColor, "avilogo")},
                               {"DVRMS", () => GetCase("flatcase", DVColor, "dvlogo")},
                               {"H264", () => GetCase("flatcase", BDColor, "h264logo")},
                               {"MPEG", () => GetCase("flatcase", null, "mpglogo")},
                               {"M2TS", () => GetCase("flatcase", BDColor, "bdlogo")},
                               {"MP4", () => GetCase("flatcase", null, "mpglogo")},
                               {"DIVX", () => GetCase("flatcase", BDColor, "divxlogo")},
                               {"MOV", () => GetCase("flatcase", BDColor, "movlogo")},
                               {"XVID", () => GetCase("flatcase", XvidColor, "xvidlogo")},
                               {"HD", () => GetCase("flatcase", BDColor, "hdlogo")},

                               {"Season", () => GetCase("flatcase", TVColor, "seasonlogo")},
                               {"Series", () => GetCase("flatcase", TVColor, "tvserieslogo")},
                               {"Specials", () => GetCase("flatcase", TVColor, "specialslogo")},
                               {"Trailer", () => GetCase("flatcase", TrailerColor, "trailerlogo")},
                               {"Remote", () => GetCase("flatcase", RemoteColor, "trailerlogo")},
                               {"BoxSet", () => GetCase("flatcase", BoxSetColor, "boxsetlogo")},
                               {"Game", () => GetCase("flatcase", null, "gamelogo")},
                               {"XBOX", () => GetCase("flatcase", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo")},
                               {"Wii", () => GetCase("flatcase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "wiilogo")},
                               {"PS1", () => GetCase("flatcase", null, "ps1logo")},
                               {"PS2", () => GetCase("flatcase", null, "ps2logo")},
                               {"PSP", () => GetCase("flatcase", null, "psplogo")},
                               {"ATARI", () => GetCase("flatcase", null, "atarilogo")},
                               {"NES", () => GetCase("flatcase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo")},
                               {"SNES", () => GetCase("flatcase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo")},
                               {"SEGA", () => GetCase("flatcase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "segalogo")},
                               {"PC", () => GetCase("flatcase", null, "pclogo")},
                               {"Offline", () => GetCase("flatcase", null, "offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // Internal image, composited
        protected static Dictionary<string, Func<Image>> InternalCase
        {
            // Recipes for the standard "Case" frame, used by the "Case", "CaseCDs" and "Discs"
            // sets. Each read gives a fresh dictionary, and an entry runs only when GetFrameFile
            // needs its file.
            get
            {
                // Example: "Remote" calls GetCase("Case", RemoteColor, "trailerlogo"). The frame
                // resource is "Case_" followed by RemoteColor's hash, with the trailer logo laid
                // over it, cached under the MD5 of "Case", that hash and "trailerlogo".
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetCase("Case")},
                               {"BD", () => GetCase("Case", BDColor, "bdlogo")},
                               {"UHD", () => GetCase("Case", null, "4kuhdlogo")},
                               {"HEVC", () => GetCase("Case", null, "hevclogo")},
                               {"DVD", () => GetCase("Case", null, "dvdlogo")},
                               {"MKV", () => GetCase("Case", BDColor, "mkvlogo")},
                               {"WMV", () => GetCase("Case", WMVColor, "wmvlogo")},
                               {"AVI", () => GetCase("Case", AVIColor, "avilogo")},
                               {"DVRMS", () => GetCase("Case", DVColor, "dvlogo")},
                               {"H264", () => GetCase("Case", BDColor, "h264logo")},
                               {"MPEG", () => GetCase("Case", null, "mpglogo")},
                               {"M2TS", () => GetCase("Case", BDColor, "bdlogo")},
                               {"MP4", () => GetCase("Case", null, "mpglogo")},
                               {"DIVX", () => GetCase("Case", BDColor, "divxlogo")},
                               {"MOV", () => GetCase("Case", BDColor, "movlogo")},
                               {"XVID", () => GetCase("Case", XvidColor, "xvidlogo")},
                               {"HD", () => GetCase("Case", BDColor, "hdlogo")},

                               //Addtion
                               {"Season", () => GetCase("Case", TVColor, "seasonlogo")},
                               {"Series", () => GetCase("Case", TVColor, "tvserieslogo")},
                               {"Specials", () => GetCase("Case", TVColor, "specialslogo")},
                               {"Trailer", () => GetCase("Case", TrailerColor, "trailerlogo")},
                               {"Remote", () => GetCase("Case", RemoteColor, "trailerlogo")},
                               {"BoxSet", () => GetCase("Case", BoxSetColor, "boxsetlogo")},
                               {"Game", () => GetCase("Case", null, "gamelogo")},
                               {"XBOX", () => GetCase("Case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo")},
                               {"Wii", () => GetCase("Case", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "wiilogo")},
                               {"PS1", () => GetCase("Case", null, "ps1logo")},
                               {"PS2", () => GetCase("Case", null, "ps2logo")},
                               {"PSP", () => GetCase("Case", null, "psplogo")},
                               {"ATARI", () => GetCase("Case", null, "atarilogo")},
                               {"NES", () => GetCase("Case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo")},
                               {"SNES", () => GetCase("Case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo")},
                               {"SEGA", () => GetCase("Case", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "segalogo")},
                               {"PC", () => GetCase("Case", null, "pclogo")},
                               {"Offline", () => GetCase("Case", null, "offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // external, composited
        protected static Dictionary<string, Func<Image>> InternalSideCase
        {
            // Side-case recipes. Media and TV entries go by name through CreateImage, so each name
            // must match a case in its switch or it loads the resource of that name unchanged;
            // "default" ("SideCase") takes that second route. Console entries call GetCase
            // directly with sc_ logos.
            get
            {
                // "BD" and "M2TS" both resolve to "BdSideCase", and "MP4" resolves to
                // "MpegSideCase", so each pair gets the same cached composite. Unlike the flat and
                // standard tables, this one has "HDDVD" and "Games" keys.
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetDynamicResource("SideCase")},
                               {"BD", () => GetDynamicResource("BdSideCase")},
                               {"UHD", () => GetDynamicResource("UhdSideCase")},
                               {"HEVC", () => GetDynamicResource("HevcSideCase")},
                               {"DVD", () => GetDynamicResource("DvdSideCase")},
                               {"MKV", () => GetDynamicResource("MkvSideCase")},
                               {"WMV", () => GetDynamicResource("WmvSideCase")},
                               {"AVI", () => GetDynamicResource("AviSideCase")},
                               {"HDDVD", () => GetDynamicResource("HddvdSideCase")},
                               {"DVRMS", () => GetDynamicResource("DvSideCase")},
                               {"H264", () => GetDynamicResource("H264SideCase")},
                               {"MPEG", () => GetDynamicResource("MpegSideCase")},
                               {"M2TS", () => GetDynamicResource("BdSideCase")},
                               {"MP4", () => GetDynamicResource("MpegSideCase")},
                               {"DIVX", () => GetDynamicResource("DivxSideCase")},
                               {"MOV", () => GetDynamicResource("MovSideCase")},
                               {"XVID", () => GetDynamicResource("XvidSideCase")},
                               {"HD", () => GetDynamicResource("HdSideCase")},

                               {"Season", () => GetDynamicResource("SeasonSideCase")},
                               {"Series", () => GetDynamicResource("SeriesSideCase")},
                               {"Specials", () => GetDynamicResource("SpecialsSideCase")},
                               {"Remote", () => GetDynamicResource("TrailerSideCase")},
                               {"Trailer", () => GetDynamicResource("TrailerSideCase")},
                               {"BoxSet", () => GetDynamicResource("BoxsetSideCase")},
                               {"Game", () => GetDynamicResource("GameSideCase")},
                               {"Games", () => GetDynamicResource("GamesSideCase")},
                               {"XBOX", () => GetCase("SideCase", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "sc_xboxlogo")},
                               {"PS1", () => GetCase("SideCase", null, "sc_ps1logo")},
                               {"PS2", () => GetCase("SideCase", null, "sc_ps2logo")},
                               {"PSP", () => GetCase("SideCase", null, "sc_psplogo")},
                               {"Wii", () => GetCase("SideCase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "sc_wiilogo")},
                               {"PC", () => GetCase("SideCase", null, "sc_pclogo")},
                               {"ATARI", () => GetCase("SideCase", null, "sc_atarilogo")},
                               {"NES", () => GetCase("SideCase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sc_neslogo")},
                               {"SNES", () => GetCase("SideCase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sc_sneslogo")},
                               {"SEGA", () => GetCase("SideCase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "sc_segalogo")},
                               {"Offline", () => GetCase("SideCase", null, "sc_offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // external, composited
        protected static Dictionary<string, Func<Image>> InternalCase3D
        {
            // Recipes for the "ThickCase" set. "HD" maps to "BdCase3D", so HD items get the BD
            // composite. Console entries call GetCase on "c3d_case" with their own shift values,
            // and those values become part of each frame file name.
            get
            {
                // The Wii and SEGA shift values differ from those for the same keys in the
                // side-case table, so these entries pick different colour-suffixed frame files.
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetDynamicResource("c3d_case")},
                               {"BD", () => GetDynamicResource("BdCase3D")},
                               {"UHD", () => GetDynamicResource("UhdCase3D")},
                               {"HEVC", () => GetDynamicResource("HevcCase3D")},
                               {"DVD", () => GetDynamicResource("DvdCase3D")},
                               {"M2TS", () => GetDynamicResource("BdCase3D")},

                               {"Series", () => GetDynamicResource("SeriesCase3D")},
                               {"Season", () => GetDynamicResource("SeasonCase3D")},
                               {"Specials", () => GetDynamicResource("SpecialsCase3D")},
                               {"BoxSet", () => GetDynamicResource("BoxsetCase3D")},
                               {"Trailer", () => GetDynamicResource("TrailerCase3D")},
                               {"Remote", () => GetDynamicResource("TrailerCase3D")},
                               {"MKV", () => GetDynamicResource("MkvCase3D")},
                               {"WMV", () => GetDynamicResource("WmvCase3D")},
                               {"AVI", () => GetDynamicResource("AviCase3D")},
                               {"HDDVD", () => GetDynamicResource("HDDVDCase3D")},
                               {"DVRMS", () => GetDynamicResource("DvCase3D")},
                               {"H264", () => GetDynamicResource("H264Case3D")},
                               {"MPEG", () => GetDynamicResource("MpegCase3D")},
                               {"MP4", () => GetDynamicResource("MpegCase3D")},
                               {"DIVX", () => GetDynamicResource("DivxCase3D")},
                               {"MOV", () => GetDynamicResource("MovCase3D")},
                               {"XVID", () => GetDynamicResource("XvidCase3D")},
                               {"HD", () => GetDynamicResource("BdCase3D")},
                               {"Game", () => GetCase("c3d_case", null, "gamelogo")},
                               {"XBOX", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo")},
                               {"Wii", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "wiilogo")},
                               {"PS1", () => GetCase("c3d_case", null, "ps1logo")},
                               {"PS2", () => GetCase("c3d_case", null, "ps2logo")},
                               {"PSP", () => GetCase("c3d_case", null, "psplogo")},
                               {"ATARI", () => GetCase("c3d_case", null, "atarilogo")},
                               {"NES", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo")},
                               {"SNES", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo")},
                               {"SEGA", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "segalogo")},
                               {"PC", () => GetCase("c3d_case", null, "pclogo")},
                               {"Offline", () => GetCase("c3d_case", null, "offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // external, composited
        protected static Dictionary<string, Func<Image>> InternalSpineCase3D
        {
            // Recipes for the "SpineCase" set. They parallel InternalCase3D on the "spine_case"
            // frame, and "default" resolves through CreateImage to the raw spine resource.
            get
            {
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetDynamicResource("StdSpineCase3D")},
                               {"BD", () => GetDynamicResource("BdSpineCase3D")},
                               {"UHD", () => GetDynamicResource("UhdSpineCase3D")},
                               {"HEVC", () => GetDynamicResource("HevcSpineCase3D")},
                               {"DVD", () => GetDynamicResource("DvdSpineCase3D")},
                               {"M2TS", () => GetDynamicResource("BdSpineCase3D")},

                               {"Series", () => GetDynamicResource("SeriesSpineCase3D")},
                               {"Season", () => GetDynamicResource("SeasonSpineCase3D")},
                               {"Specials", () => GetDynamicResource("SpecialsSpineCase3D")},
                               {"BoxSet", () => GetDynamicResource("BoxsetSpineCase3D")},
                               {"Trailer", () => GetDynamicResource("TrailerSpineCase3D")},
                               {"Remote", () => GetDynamicResource("TrailerSpineCase3D")},
                               {"MKV", () => GetDynamicResource("MkvSpineCase3D")},
                               {"WMV", () => GetDynamicResource("WmvSpineCase3D")},
                               {"AVI", () => GetDynamicResource("AviSpineCase3D")},
                               {"HDDVD", () => GetDynamicResource("HDDVDSpineCase3D")},
                               {"DVRMS", () => GetDynamicResource("DvSpineCase3D")},
                               {"H264", () => GetDynamicResource("H264SpineCase3D")},
                               {"MPEG", () => GetDynamicResource("MpegSpineCase3D")},
                               {"MP4", () => GetDynamicResource("MpegSpineCase3D")},
                               {"DIVX", () => GetDynamicResource("DivxSpineCase3D")},
                               {"MOV", () => GetDynamicResource("MovSpineCase3D")},
                               {"XVID", () => GetDynamicResource("XvidSpineCase3D")},
                               {"HD", () => GetDynamicResource("BdSpineCase3D")},
                               {"Game", () => GetCase("spine_case", null, "gamelogo")},
                               {"XBOX", () => GetCase("spine_case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo")},
                               {"Wii", () => GetCase("spine_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "wiilogo")},
                               {"PS1", () => GetCase("spine_case", null, "ps1logo")},
                               {"PS2", () => GetCase("spine_case", null, "ps2logo")},
                               {"PSP", () => GetCase("spine_case", null, "psplogo")},
                               {"ATARI", () => GetCase("spine_case", null, "atarilogo")},
                               {"NES", () => GetCase("spine_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo")},
                               {"SNES", () => GetCase("spine_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo")},
                               {"SEGA", () => GetCase("spine_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "segalogo")},
                               {"PC", () => GetCase("spine_case", null, "pclogo")},
                               {"Offline", () => GetCase("spine_case", null, "offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // internal, composited
        protected static Dictionary<string, Func<Image>> InternalMultiCase3D
        {
            // Recipes for the "OpenCaseDiscs" set, with only seven keys; other types, such as UHD
            // or Season, fall back to "default" in GetFrameFile. "M2TS" gives the bare frame
            // rather than the BD logo, and "BoxSet" reuses the BD logo with BoxSetColor.
            get
            {
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetCase("m3d_front")},
                               {"BD", () => GetCase("m3d_front", BDColor, "m3d_bdlogo")},
                               {"DVD", () => GetCase("m3d_front", null, "m3d_dvdlogo")},
                               {"M2TS", () => GetCase("m3d_front")},
                               {"BoxSet", () => GetCase("m3d_front", BoxSetColor, "m3d_bdlogo")},
                               {"Game", () => GetCase("m3d_front", null, "m3d_gamelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // internal, transparency
        protected static Dictionary<string, Func<Image>> InternalOpenCase
        {
            // Open-case frames are loaded whole, with no compositing and no GetCase disk cache.
            // "HD" and "M2TS" share the oc_bd resource with "BD".
            get
            {
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetDynamicResource("OpenCase")},
                               {"BD", () => GetCachedResource("oc_bd")},
                               {"DVD", () => GetCachedResource("oc_dvd")},
                               {"M2TS", () => GetCachedResource("oc_bd")},
                               {"HDDVD", () => GetCachedResource("oc_hddvd")},
                               {"Game", () => GetDynamicResource("OpenCase")},
                               {"HD", () => GetCachedResource("oc_bd")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // internal, composited
        protected static Dictionary<string, Func<Image>> InternalClearCase
        {
            // Clear-case recipes. Codec and console entries lay a cc_ logo over the uncoloured
            // ClearCase frame, while the TV, trailer and box set types load finished resources.
            // The table has its own "Folder" key, so LoadInfo does not add one.
            get
            {
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => GetDynamicResource("ClearCase")},
                               {"BD", () => GetCase("ClearCase", null, "cc_bdlogo")},
                               {"UHD", () => GetCase("ClearCase", null, "cc_uhdlogo")},
                               {"HEVC", () => GetCase("ClearCase", null, "cc_hevclogo")},
                               {"DVD", () => GetCase("ClearCase", null, "cc_dvdlogo")},
                               {"MKV", () => GetCase("ClearCase", null, "cc_mkvlogo")},
                               {"WMV", () => GetCase("ClearCase", null, "cc_wmvhdlogo")},
                               {"AVI", () => GetCase("ClearCase", null, "cc_avilogo")},
                               {"HDDVD", () => GetCase("ClearCase", null, "cc_hddvdlogo")},
                               {"DVRMS", () => GetCase("ClearCase", null, "cc_dvlogo")},
                               {"H264", () => GetCase("ClearCase", null, "cc_h264logo")},
                               {"MPEG", () => GetCase("ClearCase", null, "cc_mpeglogo")},
                               {"M2TS", () => GetCase("ClearCase", null, "cc_bdlogo")},
                               {"MP4", () => GetCase("ClearCase", null, "cc_mpeglogo")},
                               {"DIVX", () => GetCase("ClearCase", null, "cc_divxlogo")},
                               {"MOV", () => GetCase("ClearCase", null, "cc_movlogo")},
                               {"XVID", () => GetCase("ClearCase", null, "cc_xvidlogo")},
                               {"HD", () => GetCase("ClearCase", null, "cc_bdlogo")},

                               {"Trailer", () => GetCachedResource("cc_trailer")},
                               {"Remote", () => GetCachedResource("cc_trailer")},
                               {"BoxSet", () => GetCachedResource("cc_boxset")},
                               {"Season", () => GetCachedResource("cc_season")},
                               {"Series", () => GetCachedResource("cc_series")},
                               {"Specials", () => GetCachedResource("cc_specials")},
                               {"Folder", () => GetDynamicResource("ClearCase")},
                               {"Game", () => GetCase("ClearCase", null, "cc_gamelogo")},
                               {"Games", () => GetCase("ClearCase", null, "cc_gameslogo")},
                               {"XBOX", () => GetCase("ClearCase", null, "cc_xboxlogo")},
                               {"Wii", () => GetCase("ClearCase", null, "cc_wiilogo")},
                               {"PS1", () => GetCase("ClearCase", null, "cc_ps1logo")},
                               {"PS2", () => GetCase("ClearCase", null, "cc_ps2logo")},
                               {"PSP", () => GetCase("ClearCase", null, "cc_psplogo")},
                               {"ATARI", () => GetCase("ClearCase", null, "cc_atarilogo")},
                               {"NES", () => GetCase("ClearCase", null, "cc_neslogo")},
                               {"SNES", () => GetCase("ClearCase", null, "cc_sneslogo")},
                               {"SEGA", () => GetCase("ClearCase", null, "cc_segalogo")},
                               {"PC", () => GetCase("ClearCase", null, "cc_pclogo")},
                               {"Offline", () => GetCase("ClearCase", null, "cc_offlinelogo")},
                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        // internal, transparency
        protected static Dictionary<string, Func<Image>> InternalCCRotate
        {
            // The same recipes as InternalClearCase, but each result is passed through
            // CAHelper.RotateImage90, except "Banner", which stays unrotated. The rotation happens
            // inside the factory, so the file GetFrameFile writes is rotated while the GetCase
            // disk cache keeps the unrotated composite. Console keys such as "XBOX" are absent and
            // fall back to the rotated default.
            get
            {
                return new Dictionary<string, Func<Image>>()
                           {
                               {"default", () => CAHelper.RotateImage90(GetDynamicResource("ClearCase"))},
                               {"BD", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_bdlogo"))},
                               {"UHD", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_uhdlogo"))},
                               {"HEVC", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_hevclogo"))},
                               {"DVD", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_dvdlogo"))},
                               {"MKV", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_mkvlogo"))},
                               {"WMV", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_wmvhdlogo"))},
                               {"AVI", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_avilogo"))},
                               {"HDDVD", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_hddvdlogo"))},
                               {"DVRMS", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_dvlogo"))},
                               {"H264", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_h264logo"))},
                               {"MPEG", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_mpeglogo"))},
                               {"M2TS", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_bdlogo"))},
                               {"MP4", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_mpeglogo"))},
                               {"DIVX", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_divxlogo"))},
                               {"MOV", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_movlogo"))},
                               {"XVID", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_xvidlogo"))},
                               {"HD", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_bdlogo"))},

                               {"Trailer", () => CAHelper.RotateImage90(GetCachedResource("cc_trailer"))},
                               {"Remote", () => CAHelper.RotateImage90(GetCachedResource("cc_trailer"))},
                               {"BoxSet", () => CAHelper.RotateImage90(GetCachedResource("cc_boxset"))},
                               {"Season", () => CAHelper.RotateImage90(GetCachedResource("cc_season"))},
                               {"Series", () => CAHelper.RotateImage90(GetCachedResource("cc_series"))},
                               {"Specials", () => CAHelper.RotateImage90(GetCachedResource("cc_specials"))},
                               {"Folder", () => CAHelper.RotateImage90(GetDynamicResource("ClearCase"))},
                               {"Game", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_gamelogo"))},
                               {"Games", () => CAHelper.RotateImage90(GetCase("ClearCase", null, "cc_gameslogo"))},

                               {"Banner", () => GetCachedResource("DiamondBanner")}
                           };
            }
        }

        /// <summary>
        /// Renders text onto a new transparent canvas the size of rect. The label is composited at
        /// rect.X, rect.Y inside that canvas, so a rectangle with a non-zero origin moves the text
        /// within its own canvas.
        /// </summary>
        public static Image DrawText(
            Drawing.Rectangle rect,
            string text, string font)
        {
            var wand = CAHelper.GetNewTransparentImage(rect.Width, rect.Height);
            // The overload takes the canvas by ref because Composite returns a new image;
            // afterwards the variable holds the composited result.
            DrawText(ref wand, rect, text, font);

            return wand;
        }

        /// <summary>
        /// Draws text centred in rect onto an existing image and replaces wand with the composite.
        /// Only text coverage is kept: every pixel the rendered text touches becomes one fixed
        /// opaque colour, and the rest stays transparent.
        /// </summary>
        public static void DrawText(
            ref Image wand,
            Drawing.Rectangle rect,
            string text, string font)
        {
            var fontPath = GetFontParam(font);

            // Image.Text renders a one-band coverage mask limited to rect's size. Gravity centres
            // that mask on a canvas 10 pixels smaller than wand in each direction. For a 300×100
            // wand, the label sits centred in 290×90, and that canvas is composited at rect.X,
            // rect.Y.
            var label = Image.Text(text, width: rect.Width, height: rect.Height, align: Align.Centre, dpi: 96, font: fontPath)
                .Gravity(CompassDirection.Centre, wand.Width - 10, wand.Height - 10);

            // Ifthenelse turns any non-zero coverage into the four given band values and
            // everything else into 0, giving a four-band image. Once the image is tagged sRGB the
            // fourth band acts as alpha, and Cast keeps the bands 8-bit. Anti-aliased edge pixels
            // therefore get the full colour rather than a partial blend.
            using (label)
            using (var mask = label.Ifthenelse(new[] { 240, 248, 255, 255 }, 0)
                .Copy(interpretation: Interpretation.Srgb)
                .Cast(BandFormat.Uchar))
            {
                // With Over blending, wand's own pixels show through where the mask is
                // transparent. label and mask are disposed when the block ends.
                wand = wand.Composite(
                    mask,
                    BlendMode.Over,
                    rect.X,
                    rect.Y);
            }

        }

        /// <summary>
        /// Builds a frame with an image logo; used by the five-argument GetCase. The full frame
        /// rectangle is passed to CAHelper.DrawImage as both rectangles. The logo is not disposed
        /// here; the caller owns it.
        /// </summary>
        private static Image CreateCase(string root, ColorShift colorShift, Image logo, ILogger logger)
        {
            var wand = GetFrame(root, colorShift);

            // A null logo returns the frame alone.
            if (logo != null)
            {
                var drawingRect = new Drawing.Rectangle(0, 0, wand.Width, wand.Height);
                CAHelper.DrawImage(ref wand, logo, drawingRect, drawingRect, logger);
            }

            return wand;
        }

        /// <summary>
        /// Builds a frame with a logo resource. A null, empty or whitespace logo name returns the
        /// frame alone, which is how the one-argument GetCase builds a bare frame.
        /// </summary>
        private static Image CreateCase(string root, ColorShift colorShift, string logo)
        {
            var wand = GetFrame(root, colorShift);

            if (!string.IsNullOrWhiteSpace(logo))
            {
                // The overlay is read from its resource file and disposed after the composite. It
                // is placed at 0,0 with no scaling, so the logo appears where it sits in its own
                // file.
                using (var overlay = GetCachedResource(logo))
                {
                    wand = wand.Composite(overlay, BlendMode.Over, 0, 0);
                }
            }

            return wand;
        }

        /// <summary>
        /// Picks a frame resource, appending "_" and the shift's hash when a colour is given. No
        /// recolouring happens at run time: ("Case", BDColor) loads the resource named "Case_"
        /// followed by BDColor.GetHash(), so each colour variant must already exist as an extracted
        /// resource.
        /// </summary>
        private static Image GetFrame(string name, ColorShift colorShift)
        {
            if (colorShift != null)
            {
                name = name + "_" + colorShift.GetHash();
            }
            ServerEntryPoint.Instance.Logger.Debug("Getting frame: " + name);
            return GetCachedResource(name);
        }

        /// <summary>
        /// Returns the path of this set's frame for frameType, writing the file on first use. Types
        /// in the table are built by their factory and saved to the cache path for (Name,
        /// frameType). When the table has no "Banner" entry, "Banner" gets a fixed resource path;
        /// every other unknown type falls back to "default". The recursion ends because each table
        /// LoadInfo assigns has a "default" entry.
        /// </summary>
        public override string GetFrameFile(string frameType)
        {
            // Figure out path of new file
            if (_frameFactories.TryGetValue(frameType , out var factory))
            {
                // Files are cached per set name and frame type, so two sets sharing a table still
                // write separate files.
                var path = Plugin.Instance.GetResourceCachePath(Name , frameType);

                // Unlike GetSavedWand, the existence check happens only inside the lock, and the
                // whole build and write stays under it. Any GetCase calls made by the factory take
                // the same lock again on this thread.
                lock (FileLock)
                {
                    if (!ServerEntryPoint.Instance.FileSystem.FileExists(path))
                    {
                        ServerEntryPoint.Instance.FileSystem.CreateDirectory(Path.GetDirectoryName(path));

                        // Saves straight to the final path, with the format taken from its
                        // extension, then disposes the image; the caller gets only the path. Once
                        // the file exists it is not rebuilt here, even if the factory's inputs
                        // change.
                        using (var wand = factory())
                        {
                            wand.WriteToFile(path);
                        }
                    }

                    return path;
                }
            }
            // Reached when the set's table has no "Banner" factory, as in the "CD", "Film" and
            // "Plaque" sets.
            if (frameType == "Banner")
            {
                // Returns the extracted "Diamond" resource path directly; nothing is written to
                // the cache.
                return Plugin.Instance.GetExtractedResourceFilePath("Diamond");
            }

            // Any other missing type, such as "XBOX" in the "OpenCase" set, uses the default
            // frame. This call writes and returns the cache path for (Name, "default").
            return GetFrameFile("default");
        }

        /// <summary>
        /// Sets up the set from Name: the layout rectangle, the 3D and corner flags, the child
        /// image type and the factory table. A property a branch does not assign keeps the value it
        /// already had. After the switch, a "Folder" entry pointing at the default factory is added
        /// if the table has none.
        /// </summary>
        private void LoadInfo()
        {
            // Null or empty names choose the standard "Case" layout; a name of only whitespace is
            // left unchanged.
            if (string.IsNullOrEmpty(Name))
                Name = "Case";
            switch (Name)
            {
                // Each "Discs" variant differs from its plain counterpart only by setting
                // ChildImageType to Disc; this one uses the InternalCase table.
                case "Discs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = CaseRectangle;
                    _frameFactories = InternalCase;
                    ChildImageType = ChildImageType.Disc;
                    break;
                case "Case":
                case "CaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = CaseRectangle;
                    _frameFactories = InternalCase;
                    break;

                // The side-case layouts turn RoundCorners off and take their position from
                // SideCaseRectangle.
                case "SideCase":
                case "SideCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = SideCaseRectangle;
                    RoundCorners = false;
                    _frameFactories = InternalSideCase;
                    break;

                // The flat-case layouts share the fixed rectangle (0, 77, 574, 642). Only the
                // non-disc variant sets RequiresTransparency to false.
                case "FlatCaseDiscs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Drawing.Rectangle(0, 77, 574, 642);
                    ChildImageType = ChildImageType.Disc;
                    _frameFactories = InternalFlatCase;
                    break;
                case "FlatCase":
                case "FlatCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RequiresTransparency = false;
                    RootPosition = new Drawing.Rectangle(0, 77, 574, 642);
                    _frameFactories = InternalFlatCase;
                    break;
                // Metro is the only layout here that turns DrawSeasonNumber on. Its table draws
                // most of its labels as text.
                case "MetroCase":
                case "MetroCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RequiresTransparency = false;
                    RootPosition = new Drawing.Rectangle(3, 65, 641, 829);
                    DrawSeasonNumber = true;
                    _frameFactories = InternalMetroCase;
                    break;

                // Only "OpenCase" and "OpenCaseDiscs" set Is3D to true and give a Skew, and both
                // draw the frame on top of the cover.
                case "OpenCase":
                    Is3D = true;
                    Skew = new SkewRatios(0, 0.144, 1, 0, 0.2, 1, .95, 0.75);
                    FrameOnTop = true;

                    RootPosition = new Drawing.Rectangle(70, 72, 510, 769);
                    RoundCorners = true;
                    _frameFactories = InternalOpenCase;
                    break;
                // ThickCase and SpineCase use the 3D frame tables but keep Is3D false and set no
                // Skew. Their position rectangles come from the base class.
                case "ThickCase":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = CaseRectangle3D;
                    _frameFactories = InternalCase3D;
                    break;
                case "SpineCase":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = SpineRectangle3D;
                    _frameFactories = InternalSpineCase3D;
                    break;
                case "OpenCaseDiscs":
                    Is3D = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(34, 84, 478, 683);
                    Skew = new SkewRatios(0, 0.04, 1, 0, 0, .95, 1, 1);
                    _frameFactories = InternalMultiCase3D;
                    ChildImageType = ChildImageType.Disc;
                    break;

                // TV sets WidthAdjustment to 40 and uses a two-entry inline table; every other
                // type falls back to the TVMB frame.
                case "TV":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(28, 29, 669, 383);
                    WidthAdjustment = 40;
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetCachedResource("TVMB")},
                        {"Banner", () => GetCachedResource("DiamondBanner")}
                    };
                    break;
                // CD has no "Banner" entry, so banner requests get GetFrameFile's fixed "Diamond"
                // path.
                case "CD":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(70, 15, 470, 465);
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetCachedResource("CD")}
                    };
                    break;

                // Stack and Collage get the "Blank" resource through CreateImage's fallback, drawn
                // under the cover.
                case "Stack":
                case "Collage":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Drawing.Rectangle(70, 15, 470, 465);
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetDynamicResource("Blank")}
                    };
                    break;

                // The fan layouts use the BD side case for every type, because their table holds
                // only "default" and the "Folder" alias added below.
                case "CaseFan":
                case "Fan":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = SideCaseRectangle;
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetDynamicResource("BdSideCase")}
                    };
                    break;

                case "SideCaseDiscs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = SideCaseRectangle;
                    RoundCorners = false;
                    _frameFactories = InternalSideCase;
                    ChildImageType = ChildImageType.Disc;
                    break;

                case "Film":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Drawing.Rectangle(95, 32, 553, 348);
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetCachedResource("Film")}
                    };
                    break;

                case "Border":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Drawing.Rectangle(13, 18, 554, 351);
                    _frameFactories = new Dictionary<string, Func<Image>>()
                    {
                        {"default", () => GetCachedResource("SimpleBorder")},
                        {"Banner", () => GetCachedResource("DiamondBanner")}
                    };
                    break;

                // The clear-case layouts draw the frame on top without rounded corners; the disc
                // variant only adds ChildImageType.
                case "ClearCaseDiscs":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners =false;
                    RootPosition = new Drawing.Rectangle(75, 25, 470, 668);
                    _frameFactories = InternalClearCase;
                    ChildImageType = ChildImageType.Disc;
                    break;
                case "ClearCase":
                case "ClearCaseCDs":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners = false;
                    RootPosition = new Drawing.Rectangle(75, 25, 470, 668);
                    _frameFactories = InternalClearCase;
                    break;
                // The thumbnail uses the rotated clear-case frames and rounds its corners. Its
                // last two rectangle values (668, 470) are ClearCase's (470, 668) swapped,
                // matching the 90-degree turn.
                case "ClearCaseThumb":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners = true;
                    RootPosition = new Drawing.Rectangle(31, 75, 668, 470);
                    _frameFactories = InternalCCRotate;
                    break;
                // Rounded and Plain use a zero rectangle and the BlankOverlay resource. Rounded
                // sets JustRoundCorners, Plain sets JustOverlays, and neither assigns Is3D or
                // FrameOnTop.
                case "Rounded":
                    JustRoundCorners = true;
                    RootPosition = new Drawing.Rectangle(0, 0, 0, 0);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetDynamicResource("BlankOverlay") },
                        { "Game", () => GetDynamicResource("BlankOverlay") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                case "Plain":
                    JustOverlays = true;
                    RootPosition = new Drawing.Rectangle(0, 0, 0, 0);
                    RequiresTransparency = false;
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetDynamicResource("BlankOverlay") },
                        { "Game", () => GetDynamicResource("BlankOverlay") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                // The Diamond layouts load the "Diamond" resource for both default and Game. The
                // disc variant's last rectangle value is 667 instead of 665.
                case "DiamondDiscs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(26, 25, 472, 667);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetCachedResource("Diamond") },
                        { "Game", () => GetCachedResource("Diamond") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    ChildImageType = ChildImageType.Disc;
                    break;
                case "Diamond":
                case "DiamondCDs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(26, 25, 472, 665);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetCachedResource("Diamond") },
                        { "Game", () => GetCachedResource("Diamond") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                case "Polaroid":
                    RoundCorners = false;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(26, 5, 300, 450);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetCachedResource("polaroid") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                // DiamondNoSpace gets "DiamondNS" through CreateImage's fallback. The Sapphire
                // layouts use the same rectangle with CreateImage's "Sapphire" case, the
                // recoloured DiamondNS frame.
                case "DiamondNoSpace":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetDynamicResource("DiamondNS") },
                        { "Game", () => GetDynamicResource("DiamondNS") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                case "SapphireDiscs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetDynamicResource("Sapphire") },
                        { "Game", () => GetDynamicResource("Sapphire") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    ChildImageType = ChildImageType.Disc;
                    break;
                case "Sapphire":
                case "SapphireCDs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetDynamicResource("Sapphire") },
                        { "Game", () => GetDynamicResource("Sapphire") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
                    break;
                // Plaque has no Banner entry, so banner requests get GetFrameFile's fixed path.
                case "Plaque":
                    RoundCorners = false;
                    FrameOnTop = true;
                    RootPosition = new Drawing.Rectangle(83, 83, 382, 585);
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetCachedResource("GlassPlaque") },
                        { "Game", () => GetCachedResource("GlassPlaque") }
                    };
                    break;
                // Ignore pairs the Blank resource with a zero rectangle and sets
                // RequiresTransparency to false.
                case "Ignore":
                    RootPosition = new Drawing.Rectangle(0, 0, 0, 0);
                    RequiresTransparency = false;
                    _frameFactories = new Dictionary<string, Func<Image>>
                    {
                        { "default", () => GetCachedResource("Blank") }
                    };
                    break;
            }
            // Adds "Folder" as the same delegate as "default", so folder frames use the default
            // recipe but are saved to their own cache path (Name, "Folder"). The clear-case tables
            // already define "Folder" and skip this step. The indexing needs a "default" entry,
            // which every case in the switch above supplies.
            if (!_frameFactories.ContainsKey("Folder"))
                _frameFactories.Add("Folder", _frameFactories["default"]);
        }
    }
}
