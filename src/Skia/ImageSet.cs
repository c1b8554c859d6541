/*
 * Builds the frame images for one cover-art style and caches them as files. A set is created with
 * a style name, and LoadInfo picks that style's layout values and a dictionary that maps media
 * tags such as "BD" or "Season" to factories that produce a frame bitmap. GetFrameFile runs the
 * matching factory once, encodes the result to a cache path for that style and frame type, and
 * returns the path; later calls return the existing file. Factories compose frames from extracted
 * resource images, an optional tinted variant and a logo, through GetCase and GetSavedWand, which
 * keep a second cache of composed cases that all styles share. One static lock orders every write
 * to either cache.
 */
using MediaBrowser.Controller;
using MediaBrowser.Common.Extensions;
using MediaBrowser.Model.IO;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using static MediaBrowser.Common.Extensions.BaseExtensions;
using CoverArt.Entities;
using CoverArt.Drawing;

namespace CoverArt.Skia
{
    /// <summary>
    /// Each instance holds the frame table of one style. The static members hold no per-style data;
    /// the only state they share is the lock and the cache files on disk.
    /// </summary>
    public class ImageSet : BaseImageSet
    {
        /// <summary>
        /// Name and Rotation are stored before LoadInfo runs, because LoadInfo switches on Name to
        /// choose the layout and the frame dictionary. A null or empty name is turned into "Case"
        /// there.
        /// </summary>
        public ImageSet(string name, int rotation)
        {
            Name = name;
            Rotation = rotation;
            LoadInfo();
        }

        /// <summary>
        /// Leaves Name unset and does not call LoadInfo, so the frame dictionary keeps its empty
        /// initial value and no layout properties are assigned by this constructor.
        /// </summary>
        public ImageSet()
        {
        }

        #region FrameFactories
        /// <summary>
        /// Goes through the CreateImage name table. A listed name such as "BdSideCase" becomes a
        /// composed, cached case. A name the table does not list, such as "OpenCase", is decoded
        /// straight from the extracted resource file of that name.
        /// </summary>
        private static SKBitmap GetDynamicResource(string name)
        {
            return CreateImage(name);
        }

        /// <summary>
        /// Decodes the extracted resource file on every call and returns a new bitmap, which the
        /// caller then owns. Nothing is kept in memory between calls. GetFrame also uses this to
        /// load tinted frames under the names it builds.
        /// </summary>
        private static SKBitmap GetCachedResource(string name)
        {
            return CoverArtBaseEnhancer.Decode(Plugin.Instance.GetExtractedResourceFilePath(name));
        }

        /// <summary>
        /// Untinted frame with no logo. It is cached in the "case" folder with the base name itself
        /// as the file key, for example "Case" or "mframe". The factory passes an empty logo
        /// string, which CreateCase skips, so the cached image is the decoded frame encoded again.
        /// </summary>
        protected static SKBitmap GetCase(string baseCase)
        {
            return GetSavedWand(Plugin.Instance.GetResourceCachePath("case", baseCase), () => { return CreateCase(baseCase, null, string.Empty); });
        }

        /// <summary>
        /// Overload for logos that are drawn at run time, such as the metro text labels. The cache
        /// key cannot include the logo pixels, so it is built from the base frame, the tint hash
        /// and logoKey, and the file goes under caseName. Example: MPEG and MP4 share caseName
        /// "MPGMetroCase", base "mframe" and no tint, so only their logoKey values "MPEG" and "MP4"
        /// keep them in separate files. Calls that keep the default logoKey rely on a distinct
        /// caseName folder instead.
        /// </summary>
        protected static SKBitmap GetCase(string caseName, string baseCase, ColorShift colorShift, Func<SKBitmap> logoFactory, string logoKey = "dynamiclogo")
        {
            // A null shift adds nothing to the key, so an untinted key is just the base name plus
            // the logo key.
            var hash = colorShift == null ? string.Empty : colorShift.GetHash();
            // Taking the MD5 of the joined string gives a file name of fixed length, whatever the
            // lengths of the parts.
            var name = (baseCase + hash + logoKey).GetMD5().ToString("N");
            return GetSavedWand(Plugin.Instance.GetResourceCachePath(caseName, name), () => {
                // The logo lambda runs only on a cache miss, because GetSavedWand calls this
                // factory only when the file is absent. The logo bitmap lives only while
                // CreateCase draws it onto the frame, and is disposed afterwards.
                using (var logo = logoFactory())
                {
                    return CreateCase(baseCase, colorShift, logo);
                }
            });
        }

        /// <summary>
        /// Overload for logos stored as extracted resources. Example: GetCase("Case", null,
        /// "bdlogo") hashes "Casebdlogo", while GetCase("Case", BDColor, "bdlogo") puts BDColor's
        /// hash between the two parts. A tinted case and an untinted case with the same logo
        /// therefore get different files.
        /// </summary>
        protected static SKBitmap GetCase(string baseCase, ColorShift colorShift, string logo)
        {
            var hash = colorShift == null ? string.Empty : colorShift.GetHash();
            var name = (baseCase + hash + logo).GetMD5().ToString("N");
            // Every logo-resource case from every style is stored in the one "case" folder. The
            // same base, tint and logo in two tables therefore resolve to one file, which both
            // reuse.
            return GetSavedWand(Plugin.Instance.GetResourceCachePath("case", name), () => { return CreateCase(baseCase, colorShift, logo); });
        }

        /// <summary>
        /// One static lock for all instances. It guards both the shared case cache in GetSavedWand
        /// and the per-style frame files in GetFrameFile. A C# lock can be taken again by the
        /// thread that holds it. So when a GetFrameFile factory reaches GetSavedWand while
        /// GetFrameFile holds the lock, the thread does not block on itself.
        /// </summary>
        private static readonly object FileLock = new object();
        public static IFileSystem FileSystem
        {
            get
            {
                // Resolved through ServerEntryPoint.Instance on every access, so that instance
                // must be set before any cache method runs.
                return ServerEntryPoint.Instance.FileSystem;
            }
        }

        /// <summary>
        /// Returns a bitmap for path, and builds and saves it with factory when the file is
        /// missing. The caller owns the returned bitmap on both paths. Once the file exists, the
        /// factory is never called again for that path. A changed factory therefore has no effect
        /// on a file that is already cached until that file is removed.
        /// </summary>
        private static SKBitmap GetSavedWand(string path, Func<SKBitmap> factory)
        {
            // This first check runs without the lock, so a cache hit decodes without waiting for
            // other writers.
            if (!FileSystem.FileExists(path))
            {
                lock (FileLock)
                {
                    // Checked again under the lock, because another thread may have written the
                    // file between the first check and taking the lock. Without this second check
                    // the same case would be built and written twice.
                    if (!FileSystem.FileExists(path))
                    {
                        // The temp name keeps the target's extension, because DetectFormat chooses
                        // the encoding from the file name; the GUID keeps concurrent temp names
                        // apart. Writing to a temp file first means the cache path only receives a
                        // file whose encoding has finished.
                        var tempFile = Path.Combine(Plugin.Instance.GetTempDirectory(), Guid.NewGuid().ToString() + Path.GetExtension(path));
                        // Both directories are created before writing, since either may be missing
                        // the first time a style or case folder is used.
                        FileSystem.CreateDirectory(Path.GetDirectoryName(tempFile));
                        FileSystem.CreateDirectory(Path.GetDirectoryName(path));
                        using (var bitmap = factory())
                        {
                            // The factory result is rejected here, before anything is written, so
                            // that an empty or null bitmap never reaches the encoder.
                            if (bitmap == null || bitmap.IsEmpty || bitmap.IsNull)
                            {
                                throw new Exception("wand is null");
                            }
                            // GetPixels returns the address of the bitmap's pixel buffer. A zero
                            // address means there is no pixel memory for the pixmap below to wrap.
                            var pixels = bitmap.GetPixels();
                            if (pixels == IntPtr.Zero)
                            {
                                throw new Exception("GetPixels returned Zero");
                            }

                            // The stream is disposed when this block ends, which closes the temp
                            // file before it is copied and decoded below.
                            using (var stream = new SKFileWStream(tempFile))
                            {
                                if (!stream.IsValid)
                                {
                                    throw new Exception($"Output stream is not valid for {tempFile}");
                                }
                                // The pixmap points at the bitmap's own pixels instead of holding
                                // a copy, so the bitmap must stay alive until encoding ends; the
                                // enclosing using block ensures that. The value 100 is the top of
                                // Skia's 0 to 100 quality range for formats that use a quality
                                // setting.
                                using (var pixmap = new SKPixmap(bitmap.Info, pixels)) if (!pixmap.Encode(stream, CoverArtBaseEnhancer.DetectFormat(tempFile), 100))
                                {
                                    throw new Exception($"SKPixmap.Encode failed to {tempFile}");
                                }
                            }
                        }
                        try
                        {
                            // The false argument asks not to overwrite, so a file that already
                            // exists at path is left as it is.
                            FileSystem.CopyFile(tempFile, path, false);
                        }
                        catch (Exception)
                        {
                        }
                        // The factory's bitmap was disposed when its using block ended, so the
                        // result is decoded from the temp file, which is then deleted. This still
                        // works when the copy above failed.
                        var decoded = CoverArtBaseEnhancer.Decode(tempFile);
                        // The temp file is removed after decoding, so that only the final cache
                        // path keeps a copy of the case.
                        FileSystem.DeleteFile(tempFile);
                        return decoded;
                    }
                }
            }

            // Cache hit: each call decodes a new bitmap from the saved file.
            return CoverArtBaseEnhancer.Decode(path);
        }

        /// <summary>
        /// Maps a frame name to its image. Each listed name composes a case from a base frame, an
        /// optional tint and a logo resource, cached through GetCase. Any other name reaches the
        /// last arm and is read as an extracted resource of the same name. The three families are
        /// side cases on "SideCase", 3D cases on "c3d_case" and 3D spines on "spine_case", each
        /// with its own logo names. "StdSpineCase3D" is the only listed name that returns a plain
        /// resource.
        /// </summary>
        private static SKBitmap CreateImage(string name)
        {
            // Example: "DvdSideCase" becomes GetCase("SideCase", null, "sc_dvdlogo"). "SideCase"
            // itself is not listed, so it is decoded from the resource "SideCase". "Sapphire"
            // tints "DiamondNS" and draws "BlankOverlay" on it.
            return name switch
            {
                "BdSideCase" => GetCase("SideCase", BDColor, "sc_bdlogo"),
                "UhdSideCase" => GetCase("SideCase", null, "sc_uhdlogo"),
                "HevcSideCase" => GetCase("SideCase", null, "sc_hevclogo"),
                "H264SideCase" => GetCase("SideCase", BDColor, "sc_h264logo"),
                "WmvSideCase" => GetCase("SideCase", WMVColor, "sc_wmvlogo"),
                "DvdSideCase" => GetCase("SideCase", null, "sc_dvdlogo"),
                "HddvdSideCase" => GetCase("SideCase", new ColorShift() { RedShift = 0.3311558f }, "sc_hddvdlogo"),
                "HdSideCase" => GetCase("SideCase", BDColor, "sc_hdlogo"),
                "DivxSideCase" => GetCase("SideCase", BDColor, "sc_divxlogo"),
                "XvidSideCase" => GetCase("SideCase", XvidColor, "sc_xvidlogo"),
                "MkvSideCase" => GetCase("SideCase", BDColor, "sc_mkvlogo"),
                "MpegSideCase" => GetCase("SideCase", null, "sc_mpglogo"),
                "AviSideCase" => GetCase("SideCase", AVIColor, "sc_avilogo"),
                "DvSideCase" => GetCase("SideCase", DVColor, "sc_dvlogo"),
                "MovSideCase" => GetCase("SideCase", BDColor, "sc_movlogo"),
                "SeasonSideCase" => GetCase("SideCase", TVColor, "sc_seasonlogo"),
                "SeriesSideCase" => GetCase("SideCase", TVColor, "sc_serieslogo"),
                "SpecialsSideCase" => GetCase("SideCase", TVColor, "sc_specialslogo"),
                "TrailerSideCase" => GetCase("SideCase", TrailerColor, "sc_trailerlogo"),
                "BoxsetSideCase" => GetCase("SideCase", BoxSetColor, "sc_boxsetlogo"),
                "GameSideCase" => GetCase("SideCase", null, "sc_gamelogo"),
                "GamesSideCase" => GetCase("SideCase", null, "sc_gameslogo"),
                "NesSideCase" => GetCase("SideCase", null, "sc_neslogo"),

                "HDDVDCase3D" => GetCase("c3d_case", new ColorShift() { RedShift = 0.3311558f }, "hddvdlogo"),
                "DvdCase3D" => GetCase("c3d_case", null, "dvdlogo"),
                "BdCase3D" => GetCase("c3d_case", BDColor, "bdlogo"),
                "UhdCase3D" => GetCase("c3d_case", null, "4kuhdlogo"),
                "HevcCase3D" => GetCase("c3d_case", null, "hevclogo"),
                "SeasonCase3D" => GetCase("c3d_case", TVColor, "seasonlogo"),
                "SeriesCase3D" => GetCase("c3d_case", TVColor, "tvserieslogo"),
                "SpecialsCase3D" => GetCase("c3d_case", TVColor, "specialslogo"),
                "TrailerCase3D" => GetCase("c3d_case", TrailerColor, "trailerlogo"),
                "BoxsetCase3D" => GetCase("c3d_case", BoxSetColor, "boxsetlogo"),
                "DivxCase3D" => GetCase("c3d_case", BDColor, "divxlogo"),
                "MovCase3D" => GetCase("c3d_case", BDColor, "movlogo"),
                "XvidCase3D" => GetCase("c3d_case", new ColorShift() { GreenShift = 0.125f, BlueShift = 0.32f }, "xvidlogo"),
                "H264Case3D" => GetCase("c3d_case", BDColor, "h264logo"),
                "MkvCase3D" => GetCase("c3d_case", BDColor, "mkvlogo"),
                "MpegCase3D" => GetCase("c3d_case", null, "mpglogo"),
                "AviCase3D" => GetCase("c3d_case", AVIColor, "avilogo"),
                "WmvCase3D" => GetCase("c3d_case", WMVColor, "wmvlogo"),
                "DvCase3D" => GetCase("c3d_case", DVColor, "dvlogo"),

                "StdSpineCase3D" => GetCachedResource("spine_case"),
                "HDDVDSpineCase3D" => GetCase("spine_case", new ColorShift() { RedShift = 0.3311558f }, "hddvdlogo"),
                "DvdSpineCase3D" => GetCase("spine_case", null, "dvdlogo"),
                "BdSpineCase3D" => GetCase("spine_case", BDColor, "bdlogo"),
                "UhdSpineCase3D" => GetCase("spine_case", null, "4kuhdlogo"),
                "HevcSpineCase3D" => GetCase("spine_case", null, "hevclogo"),
                "SeasonSpineCase3D" => GetCase("spine_case", TVColor, "seasonlogo"),
                "SeriesSpineCase3D" => GetCase("spine_case", TVColor, "tvserieslogo"),
                "SpecialsSpineCase3D" => GetCase("spine_case", TVColor, "specialslogo"),
                "TrailerSpineCase3D" => GetCase("spine_case", TrailerColor, "trailerlogo"),
                "BoxsetSpineCase3D" => GetCase("spine_case", BoxSetColor, "boxsetlogo"),
                "DivxSpineCase3D" => GetCase("spine_case", BDColor, "divxlogo"),
                "MovSpineCase3D" => GetCase("spine_case", BDColor, "movlogo"),
                "XvidSpineCase3D" => GetCase("spine_case", new ColorShift() { GreenShift = 0.125f, BlueShift = 0.32f }, "xvidlogo"),
                "H264SpineCase3D" => GetCase("spine_case", BDColor, "h264logo"),
                "MkvSpineCase3D" => GetCase("spine_case", BDColor, "mkvlogo"),
                "MpegSpineCase3D" => GetCase("spine_case", null, "mpglogo"),
                "AviSpineCase3D" => GetCase("spine_case", AVIColor, "avilogo"),
                "WmvSpineCase3D" => GetCase("spine_case", WMVColor, "wmvlogo"),
                "DvSpineCase3D" => GetCase("spine_case", DVColor, "dvlogo"),

                "Sapphire" => GetCase("DiamondNS", new ColorShift() { GreenShift = 0.125f, BlueShift = 0.32f }, "BlankOverlay"),
                _ => GetCachedResource(name),
            };
        }

        /// <summary>
        /// Metro style table. Each read of this property builds a new dictionary, and the lambdas
        /// run only when GetFrameFile calls them, so reading the table decodes nothing. Most
        /// entries draw their label as text with MetroFont into MetroTextRectangle and use the
        /// run-time logo overload of GetCase, keyed by the caseName they pass. BD, UHD, DVD, M2TS
        /// and Season use logo resources instead, and Season's logo is the "Blank" resource.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalMetroCase
        {
            get
            {

                // Remote reuses the caseName "TrailerMetroCase" and the "Trailer" label. It
                // differs from Trailer only in its tint, so only the tint hash in the key keeps
                // the two cache files apart.
                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetCase("mframe")},
                        { "BD", () => GetCase("mframe", BDColor, "mbdlogo") },
                        { "UHD", () => GetCase("mframe", null, "m4kuhdlogo") },
                        { "HEVC", () => GetCase("HevcMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "HEVC", MetroFont)) },
                        { "DVD", () => GetCase("mframe", null, "mdvdlogo") },
                        { "MKV", () => GetCase("MKVMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "MKV", MetroFont)) },
                        { "WMV", () => GetCase("WMVMetroCase", "mframe", WMVColor, () => DrawText(MetroTextRectangle, "WMV", MetroFont)) },
                        { "AVI", () => GetCase("AVIMetroCase", "mframe", AVIColor, () => DrawText(MetroTextRectangle, "AVI", MetroFont)) },
                        { "DVRMS", () => GetCase("DVMetroCase", "mframe", DVColor, () => DrawText(MetroTextRectangle, "D-Video", MetroFont)) },
                        { "H264", () => GetCase("H264MetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "H-264", MetroFont)) },
                        { "H265", () => GetCase("H265MetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "H-265", MetroFont)) },
                        { "MPEG", () => GetCase("MPGMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "MPEG", MetroFont), "MPEG") },
                        { "M2TS", () => GetCase("mframe", BDColor, "mbdlogo") },
                        { "MP4", () => GetCase("MPGMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "MP4", MetroFont), "MP4") },
                        { "DIVX", () => GetCase("DIVXMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "Divx", MetroFont)) },
                        { "MOV", () => GetCase("MOVCMetroase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "Mov", MetroFont)) },
                        { "XVID", () => GetCase("XVIDMetroCase", "mframe", XvidColor, () => DrawText(MetroTextRectangle, "Xvid", MetroFont)) },
                        { "HD", () => GetCase("HDMetroCase", "mframe", BDColor, () => DrawText(MetroTextRectangle, "HD", MetroFont)) },
                        { "SD", () => GetCase("SDMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "SD", MetroFont)) },
                        { "Season", () => GetCase("mframe", TVColor, "Blank") },
                        { "Series", () => GetCase("SeriesMetroCase", "mframe", TVColor, () => DrawText(MetroTextRectangle, "TV Series", MetroFont)) },
                        { "Specials", () => GetCase("SpecialsMetroCase", "mframe", TVColor, () => DrawText(MetroTextRectangle, "Specials", MetroFont)) },
                        { "Trailer", () => GetCase("TrailerMetroCase", "mframe", TrailerColor, () => DrawText(MetroTextRectangle, "Trailer", MetroFont)) },
                        { "Remote", () => GetCase("TrailerMetroCase", "mframe", RemoteColor, () => DrawText(MetroTextRectangle, "Trailer", MetroFont)) },
                        { "BoxSet", () => GetCase("BoxsetMetroCase", "mframe", BoxSetColor, () => DrawText(MetroTextRectangle, "Box Set", MetroFont)) },
                        { "Game", () => GetCase("GameMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "Game", MetroFont)) },
                        { "XBOX", () => GetCase("XBOXMetroCase", "mframe", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, () => DrawText(MetroTextRectangle, "XBox", MetroFont)) },
                        { "Wii", () => GetCase("WiiMetroCase", "mframe", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, () => DrawText(MetroTextRectangle, "Wii", MetroFont)) },
                        { "PS1", () => GetCase("PS1MetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "PlayStation", MetroFont)) },
                        { "PS2", () => GetCase("PS2MetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "PlayStation 2", MetroFont)) },
                        { "PSP", () => GetCase("PSPMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "PSP", MetroFont)) },
                        { "ATARI", () => GetCase("ATARIMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "Atari", MetroFont)) },
                        { "NES", () => GetCase("NESMetroCase", "mframe", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, () => DrawText(MetroTextRectangle, "Nintendo", MetroFont)) },
                        { "SNES", () => GetCase("SNESMetroCase", "mframe", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, () => DrawText(MetroTextRectangle, "S-NES", MetroFont)) },
                        { "SEGA", () => GetCase("SEGAMetroCase", "mframe", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, () => DrawText(MetroTextRectangle, "Sega", MetroFont)) },
                        { "PC", () => GetCase("PCMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "PC Game", MetroFont)) },
                        { "Offline", () => GetCase("OLMetroCase", "mframe", null, () => DrawText(MetroTextRectangle, "Off-Line", MetroFont)) },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
            }
        }

        /// <summary>
        /// Flat style table. It has the same keys as the standard case table. Apart from "default"
        /// and "Banner", every entry pairs the "flatcase" frame with a logo resource. M2TS reuses
        /// the BD logo and MP4 reuses the MPEG logo.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalFlatCase
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetCase("flatcase")},
                        { "BD", () => GetCase("flatcase", BDColor, "bdlogo") },
                        { "UHD", () => GetCase("flatcase", null, "4kuhdlogo") },
                        { "HEVC", () => GetCase("flatcase", null, "hevclogo") },
                        { "DVD", () => GetCase("flatcase", null, "dvdlogo") },
                        { "MKV", () => GetCase("flatcase", BDColor, "mkvlogo") },
                        { "WMV", () => GetCase("flatcase", WMVColor, "wmvlogo") },
                        { "AVI", () => GetCase("flatcase", AVIColor, "avilogo") },
                        { "DVRMS", () => GetCase("flatcase", DVColor, "dvlogo") },
                        { "H264", () => GetCase("flatcase", BDColor, "h264logo") },
                        { "MPEG", () => GetCase("flatcase", null, "mpglogo") },
                        { "M2TS", () => GetCase("flatcase", BDColor, "bdlogo") },
                        { "MP4", () => GetCase("flatcase", null, "mpglogo") },
                        { "DIVX", () => GetCase("flatcase", BDColor, "divxlogo") },
                        { "MOV", () => GetCase("flatcase", BDColor, "movlogo") },
                        { "XVID", () => GetCase("flatcase", XvidColor, "xvidlogo") },
                        { "HD", () => GetCase("flatcase", BDColor, "hdlogo") },
                        { "Season", () => GetCase("flatcase", TVColor, "seasonlogo") },
                        { "Series", () => GetCase("flatcase", TVColor, "tvserieslogo") },
                        { "Specials", () => GetCase("flatcase", TVColor, "specialslogo") },
                        { "Trailer", () => GetCase("flatcase", TrailerColor, "trailerlogo") },
                        { "Remote", () => GetCase("flatcase", RemoteColor, "trailerlogo") },
                        { "BoxSet", () => GetCase("flatcase", BoxSetColor, "boxsetlogo") },
                        { "Game", () => GetCase("flatcase", null, "gamelogo") },
                        { "XBOX", () => GetCase("flatcase", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo") },
                        { "Wii", () => GetCase("flatcase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "wiilogo") },
                        { "PS1", () => GetCase("flatcase", null, "ps1logo") },
                        { "PS2", () => GetCase("flatcase", null, "ps2logo") },
                        { "PSP", () => GetCase("flatcase", null, "psplogo") },
                        { "ATARI", () => GetCase("flatcase", null, "atarilogo") },
                        { "NES", () => GetCase("flatcase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo") },
                        { "SNES", () => GetCase("flatcase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo") },
                        { "SEGA", () => GetCase("flatcase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "segalogo") },
                        { "PC", () => GetCase("flatcase", null, "pclogo") },
                        { "Offline", () => GetCase("flatcase", null, "offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
            }
        }

        /// <summary>
        /// Standard table, used by the Case, CaseCDs and Discs styles. It has the same shape as the
        /// flat table but uses the "Case" frame. Remote uses RemoteColor with the trailer logo, so
        /// it differs from Trailer only by its tint.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalCase
        {
            get
            {
                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetCase("Case")},
                        { "BD", () => GetCase("Case", BDColor, "bdlogo") },
                        { "UHD", () => GetCase("Case", null, "4kuhdlogo") },
                        { "HEVC", () => GetCase("Case", null, "hevclogo") },
                        { "DVD", () => GetCase("Case", null, "dvdlogo") },
                        { "MKV", () => GetCase("Case", BDColor, "mkvlogo") },
                        { "WMV", () => GetCase("Case", WMVColor, "wmvlogo") },
                        { "AVI", () => GetCase("Case", AVIColor, "avilogo") },
                        { "DVRMS", () => GetCase("Case", DVColor, "dvlogo") },
                        { "H264", () => GetCase("Case", BDColor, "h264logo") },
                        { "MPEG", () => GetCase("Case", null, "mpglogo") },
                        { "M2TS", () => GetCase("Case", BDColor, "bdlogo") },
                        { "MP4", () => GetCase("Case", null, "mpglogo") },
                        { "DIVX", () => GetCase("Case", BDColor, "divxlogo") },
                        { "MOV", () => GetCase("Case", BDColor, "movlogo") },
                        { "XVID", () => GetCase("Case", XvidColor, "xvidlogo") },
                        { "HD", () => GetCase("Case", BDColor, "hdlogo") },
                        { "Season", () => GetCase("Case", TVColor, "seasonlogo") },
                        { "Series", () => GetCase("Case", TVColor, "tvserieslogo") },
                        { "Specials", () => GetCase("Case", TVColor, "specialslogo") },
                        { "Trailer", () => GetCase("Case", TrailerColor, "trailerlogo") },
                        { "Remote", () => GetCase("Case", RemoteColor, "trailerlogo") },
                        { "BoxSet", () => GetCase("Case", BoxSetColor, "boxsetlogo") },
                        { "Game", () => GetCase("Case", null, "gamelogo") },
                        { "XBOX", () => GetCase("Case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo") },
                        { "Wii", () => GetCase("Case", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "wiilogo") },
                        { "PS1", () => GetCase("Case", null, "ps1logo") },
                        { "PS2", () => GetCase("Case", null, "ps2logo") },
                        { "PSP", () => GetCase("Case", null, "psplogo") },
                        { "ATARI", () => GetCase("Case", null, "atarilogo") },
                        { "NES", () => GetCase("Case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo") },
                        { "SNES", () => GetCase("Case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo") },
                        { "SEGA", () => GetCase("Case", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "segalogo") },
                        { "PC", () => GetCase("Case", null, "pclogo") },
                        { "Offline", () => GetCase("Case", null, "offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };
            }
        }

        /// <summary>
        /// Side-case table. Most entries call GetDynamicResource with a name from CreateImage's
        /// table, so their frame and logo choice lives there. The console and offline entries call
        /// GetCase directly with "sc_" logos. Unlike the flat and standard tables, it has HDDVD and
        /// Games keys.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalSideCase
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("SideCase")},
                        { "BD", () => GetDynamicResource("BdSideCase") },
                        { "UHD", () => GetDynamicResource("UhdSideCase") },
                        { "HEVC", () => GetDynamicResource("HevcSideCase") },
                        { "DVD", () => GetDynamicResource("DvdSideCase") },
                        { "MKV", () => GetDynamicResource("MkvSideCase") },
                        { "WMV", () => GetDynamicResource("WmvSideCase") },
                        { "AVI", () => GetDynamicResource("AviSideCase") },
                        { "HDDVD", () => GetDynamicResource("HddvdSideCase") },
                        { "DVRMS", () => GetDynamicResource("DvSideCase") },
                        { "H264", () => GetDynamicResource("H264SideCase") },
                        { "MPEG", () => GetDynamicResource("MpegSideCase") },
                        { "M2TS", () => GetDynamicResource("BdSideCase") },
                        { "MP4", () => GetDynamicResource("MpegSideCase") },
                        { "DIVX", () => GetDynamicResource("DivxSideCase") },
                        { "MOV", () => GetDynamicResource("MovSideCase") },
                        { "XVID", () => GetDynamicResource("XvidSideCase") },
                        { "HD", () => GetDynamicResource("HdSideCase") },
                        { "Season", () => GetDynamicResource("SeasonSideCase") },
                        { "Series", () => GetDynamicResource("SeriesSideCase") },
                        { "Specials", () => GetDynamicResource("SpecialsSideCase") },
                        { "Remote", () => GetDynamicResource("TrailerSideCase") },
                        { "Trailer", () => GetDynamicResource("TrailerSideCase") },
                        { "BoxSet", () => GetDynamicResource("BoxsetSideCase") },
                        { "Game", () => GetDynamicResource("GameSideCase") },
                        { "Games", () => GetDynamicResource("GamesSideCase") },
                        { "XBOX", () => GetCase("SideCase", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "sc_xboxlogo") },
                        { "PS1", () => GetCase("SideCase", null, "sc_ps1logo") },
                        { "PS2", () => GetCase("SideCase", null, "sc_ps2logo") },
                        { "PSP", () => GetCase("SideCase", null, "sc_psplogo") },
                        { "Wii", () => GetCase("SideCase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "sc_wiilogo") },
                        { "PC", () => GetCase("SideCase", null, "sc_pclogo") },
                        { "ATARI", () => GetCase("SideCase", null, "sc_atarilogo") },
                        { "NES", () => GetCase("SideCase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sc_neslogo") },
                        { "SNES", () => GetCase("SideCase", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sc_sneslogo") },
                        { "SEGA", () => GetCase("SideCase", new ColorShift() { RedShift = 0.6998f, BlueShift = 0.6998f, GreenShift = 0.6998f }, "sc_segalogo") },
                        { "Offline", () => GetCase("SideCase", null, "sc_offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };

            }
        }

        /// <summary>
        /// 3D case table on "c3d_case". The video and TV keys go through CreateImage names, and HD
        /// and M2TS both resolve to "BdCase3D". Game and the console keys call GetCase directly.
        /// Wii and SEGA pass the shift 0.5998 here, where the 2D tables pass 0.6998, so they
        /// request a different tinted frame.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalCase3D
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("c3d_case")},
                        { "BD", () => GetDynamicResource("BdCase3D") },
                        { "UHD", () => GetDynamicResource("UhdCase3D") },
                        { "HEVC", () => GetDynamicResource("HevcCase3D") },
                        { "DVD", () => GetDynamicResource("DvdCase3D") },
                        { "M2TS", () => GetDynamicResource("BdCase3D") },
                        { "Series", () => GetDynamicResource("SeriesCase3D") },
                        { "Season", () => GetDynamicResource("SeasonCase3D") },
                        { "Specials", () => GetDynamicResource("SpecialsCase3D") },
                        { "BoxSet", () => GetDynamicResource("BoxsetCase3D") },
                        { "Trailer", () => GetDynamicResource("TrailerCase3D") },
                        { "Remote", () => GetDynamicResource("TrailerCase3D") },
                        { "MKV", () => GetDynamicResource("MkvCase3D") },
                        { "WMV", () => GetDynamicResource("WmvCase3D") },
                        { "AVI", () => GetDynamicResource("AviCase3D") },
                        { "HDDVD", () => GetDynamicResource("HDDVDCase3D") },
                        { "DVRMS", () => GetDynamicResource("DvCase3D") },
                        { "H264", () => GetDynamicResource("H264Case3D") },
                        { "MPEG", () => GetDynamicResource("MpegCase3D") },
                        { "MP4", () => GetDynamicResource("MpegCase3D") },
                        { "DIVX", () => GetDynamicResource("DivxCase3D") },
                        { "MOV", () => GetDynamicResource("MovCase3D") },
                        { "XVID", () => GetDynamicResource("XvidCase3D") },
                        { "HD", () => GetDynamicResource("BdCase3D") },
                        { "Game", () => GetCase("c3d_case", null, "gamelogo") },
                        { "XBOX", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo") },
                        { "Wii", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "wiilogo") },
                        { "PS1", () => GetCase("c3d_case", null, "ps1logo") },
                        { "PS2", () => GetCase("c3d_case", null, "ps2logo") },
                        { "PSP", () => GetCase("c3d_case", null, "psplogo") },
                        { "ATARI", () => GetCase("c3d_case", null, "atarilogo") },
                        { "NES", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo") },
                        { "SNES", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo") },
                        { "SEGA", () => GetCase("c3d_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "segalogo") },
                        { "PC", () => GetCase("c3d_case", null, "pclogo") },
                        { "Offline", () => GetCase("c3d_case", null, "offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }

                    };

            }
        }

        /// <summary>
        /// Spine table. It has the same keys as the 3D case table, with "spine_case" and the
        /// SpineCase3D names in place of the 3D case names. Its "default" maps to "StdSpineCase3D",
        /// which CreateImage reads as the plain "spine_case" resource.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalSpineCase3D
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("StdSpineCase3D")},
                        { "BD", () => GetDynamicResource("BdSpineCase3D") },
                        { "UHD", () => GetDynamicResource("UhdSpineCase3D") },
                        { "HEVC", () => GetDynamicResource("HevcSpineCase3D") },
                        { "DVD", () => GetDynamicResource("DvdSpineCase3D") },
                        { "M2TS", () => GetDynamicResource("BdSpineCase3D") },
                        { "Series", () => GetDynamicResource("SeriesSpineCase3D") },
                        { "Season", () => GetDynamicResource("SeasonSpineCase3D") },
                        { "Specials", () => GetDynamicResource("SpecialsSpineCase3D") },
                        { "BoxSet", () => GetDynamicResource("BoxsetSpineCase3D") },
                        { "Trailer", () => GetDynamicResource("TrailerSpineCase3D") },
                        { "Remote", () => GetDynamicResource("TrailerSpineCase3D") },
                        { "MKV", () => GetDynamicResource("MkvSpineCase3D") },
                        { "WMV", () => GetDynamicResource("WmvSpineCase3D") },
                        { "AVI", () => GetDynamicResource("AviSpineCase3D") },
                        { "HDDVD", () => GetDynamicResource("HDDVDSpineCase3D") },
                        { "DVRMS", () => GetDynamicResource("DvSpineCase3D") },
                        { "H264", () => GetDynamicResource("H264SpineCase3D") },
                        { "MPEG", () => GetDynamicResource("MpegSpineCase3D") },
                        { "MP4", () => GetDynamicResource("MpegSpineCase3D") },
                        { "DIVX", () => GetDynamicResource("DivxSpineCase3D") },
                        { "MOV", () => GetDynamicResource("MovSpineCase3D") },
                        { "XVID", () => GetDynamicResource("XvidSpineCase3D") },
                        { "HD", () => GetDynamicResource("BdSpineCase3D") },
                        { "Game", () => GetCase("spine_case", null, "gamelogo") },
                        { "XBOX", () => GetCase("spine_case", new ColorShift() { RedShift = 0.0998f, BlueShift = 0.0998f, GreenShift = 0.0998f }, "xboxlogo") },
                        { "Wii", () => GetCase("spine_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "wiilogo") },
                        { "PS1", () => GetCase("spine_case", null, "ps1logo") },
                        { "PS2", () => GetCase("spine_case", null, "ps2logo") },
                        { "PSP", () => GetCase("spine_case", null, "psplogo") },
                        { "ATARI", () => GetCase("spine_case", null, "atarilogo") },
                        { "NES", () => GetCase("spine_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "neslogo") },
                        { "SNES", () => GetCase("spine_case", new ColorShift() { RedShift = 0.4998f, BlueShift = 0.4998f, GreenShift = 0.4998f }, "sneslogo") },
                        { "SEGA", () => GetCase("spine_case", new ColorShift() { RedShift = 0.5998f, BlueShift = 0.5998f, GreenShift = 0.5998f }, "segalogo") },
                        { "PC", () => GetCase("spine_case", null, "pclogo") },
                        { "Offline", () => GetCase("spine_case", null, "offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }

                    };


            }
        }

        /// <summary>
        /// Table for the multi-disc 3D front. It has only seven keys, so any other tag falls back
        /// to "default" in GetFrameFile. BoxSet reuses the BD logo with the box-set tint, and M2TS
        /// gets the bare frame with no logo.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalMultiCase3D
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetCase("m3d_front")},
                        { "BD", () => GetCase("m3d_front", BDColor, "m3d_bdlogo") },
                        { "DVD", () => GetCase("m3d_front", null, "m3d_dvdlogo") },
                        { "M2TS", () => GetCase("m3d_front") },
                        { "BoxSet", () => GetCase("m3d_front", BoxSetColor, "m3d_bdlogo") },
                        { "Game", () => GetCase("m3d_front", null, "m3d_gamelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };

            }
        }

        /// <summary>
        /// Open case table. Default and Game come from the "OpenCase" resource, which CreateImage
        /// does not list. The disc formats come from ready-made "oc_" resources, with HD and M2TS
        /// sharing the BD image. None of these pass through GetSavedWand, so GetFrameFile is the
        /// only cache they use.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalOpenCase
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("OpenCase")},
                        { "BD", () => GetCachedResource("oc_bd") },
                        { "DVD", () => GetCachedResource("oc_dvd") },
                        { "M2TS", () => GetCachedResource("oc_bd") },
                        { "HDDVD", () => GetCachedResource("oc_hddvd") },
                        { "Game", () => GetDynamicResource("OpenCase") },
                        { "HD", () => GetCachedResource("oc_bd") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }

                    };
            }
        }

        /// <summary>
        /// Clear case table. Its logos are drawn on "ClearCase" without any tint. The TV, trailer
        /// and box-set tags use complete ready-made "cc_" images. "Folder" is listed here, so
        /// LoadInfo does not add its own copy of "default".
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalClearCase
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("ClearCase")},
                        { "BD", () => GetCase("ClearCase", null, "cc_bdlogo") },
                        { "UHD", () => GetCase("ClearCase", null, "cc_uhdlogo") },
                        { "HEVC", () => GetCase("ClearCase", null, "cc_hevclogo") },
                        { "DVD", () => GetCase("ClearCase", null, "cc_dvdlogo") },
                        { "MKV", () => GetCase("ClearCase", null, "cc_mkvlogo") },
                        { "WMV", () => GetCase("ClearCase", null, "cc_wmvhdlogo") },
                        { "AVI", () => GetCase("ClearCase", null, "cc_avilogo") },
                        { "HDDVD", () => GetCase("ClearCase", null, "cc_hddvdlogo") },
                        { "DVRMS", () => GetCase("ClearCase", null, "cc_dvlogo")  },
                        { "H264", () => GetCase("ClearCase", null, "cc_h264logo")  },
                        { "MPEG", () => GetCase("ClearCase", null, "cc_mpeglogo")  },
                        { "M2TS", () => GetCase("ClearCase", null, "cc_bdlogo")  },
                        { "MP4", () => GetCase("ClearCase", null, "cc_mpeglogo")  },
                        { "DIVX", () => GetCase("ClearCase", null, "cc_divxlogo")  },
                        { "MOV", () => GetCase("ClearCase", null, "cc_movlogo")  },
                        { "XVID", () => GetCase("ClearCase", null, "cc_xvidlogo")  },
                        { "HD", () => GetCase("ClearCase", null, "cc_bdlogo")  },
                        { "Trailer", () => GetCachedResource("cc_trailer") },
                        { "Remote", () => GetCachedResource("cc_trailer") },
                        { "BoxSet", () => GetCachedResource("cc_boxset") },
                        { "Season", () => GetCachedResource("cc_season") },
                        { "Series", () => GetCachedResource("cc_series") },
                        { "Specials", () => GetCachedResource("cc_specials") },
                        { "Folder", () => GetDynamicResource("ClearCase") },
                        { "Game", () => GetCase("ClearCase", null, "cc_gamelogo") },
                        { "Games", () => GetCase("ClearCase", null, "cc_gameslogo") },
                        { "XBOX", () => GetCase("ClearCase", null, "cc_xboxlogo") },
                        { "Wii", () => GetCase("ClearCase", null, "cc_wiilogo") },
                        { "PS1", () => GetCase("ClearCase", null, "cc_ps1logo") },
                        { "PS2", () => GetCase("ClearCase", null, "cc_ps2logo") },
                        { "PSP", () => GetCase("ClearCase", null, "cc_psplogo") },
                        { "ATARI", () => GetCase("ClearCase", null, "cc_atarilogo") },
                        { "NES", () => GetCase("ClearCase", null, "cc_neslogo") },
                        { "SNES", () => GetCase("ClearCase", null, "cc_sneslogo") },
                        { "SEGA", () => GetCase("ClearCase", null, "cc_segalogo") },
                        { "PC", () => GetCase("ClearCase", null, "cc_pclogo") },
                        { "Offline", () => GetCase("ClearCase", null, "cc_offlinelogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };

            }
        }

        /// <summary>
        /// Clear case table for thumbnails. It draws the same logos on "ClearCaseThumb". The
        /// ready-made "cc_" images it shares with the clear-case table go through RotateImage90
        /// each time the factory runs; only GetFrameFile's output file caches the turned result.
        /// </summary>
        protected static Dictionary<string, Func<SKBitmap>> InternalCCRotate
        {
            get
            {

                return new Dictionary<string, Func<SKBitmap>> {
                        { "default", () => GetDynamicResource("ClearCaseThumb")},
                        { "BD", () => GetCase("ClearCaseThumb", null, "cc_bdlogo")},
                        { "UHD", () => GetCase("ClearCaseThumb", null, "cc_uhdlogo") },
                        { "HEVC", () => GetCase("ClearCaseThumb", null, "cc_hevclogo") },
                        { "DVD", () => GetCase("ClearCaseThumb", null, "cc_dvdlogo") },
                        { "MKV", () => GetCase("ClearCaseThumb", null, "cc_mkvlogo") },
                        { "WMV", () => GetCase("ClearCaseThumb", null, "cc_wmvhdlogo") },
                        { "AVI", () => GetCase("ClearCaseThumb", null, "cc_avilogo") },
                        { "HDDVD", () => GetCase("ClearCaseThumb", null, "cc_hddvdlogo") },
                        { "DVRMS", () => GetCase("ClearCaseThumb", null, "cc_dvlogo")  },
                        { "H264", () => GetCase("ClearCaseThumb", null, "cc_h264logo")  },
                        { "MPEG", () => GetCase("ClearCaseThumb", null, "cc_mpeglogo")  },
                        { "M2TS", () => GetCase("ClearCaseThumb", null, "cc_bdlogo")  },
                        { "MP4", () => GetCase("ClearCaseThumb", null, "cc_mpeglogo")  },
                        { "DIVX", () => GetCase("ClearCaseThumb", null, "cc_divxlogo")  },
                        { "MOV", () => GetCase("ClearCaseThumb", null, "cc_movlogo")  },
                        { "XVID", () => GetCase("ClearCaseThumb", null, "cc_xvidlogo")  },
                        { "HD", () => GetCase("ClearCaseThumb", null, "cc_bdlogo")  },
                        { "Trailer", () => GetCachedResource("cc_trailer").RotateImage90() },
                        { "Remote", () => GetCachedResource("cc_trailer").RotateImage90() },
                        { "BoxSet", () => GetCachedResource("cc_boxset").RotateImage90() },
                        { "Season", () => GetCachedResource("cc_season").RotateImage90() },
                        { "Series", () => GetCachedResource("cc_series").RotateImage90() },
                        { "Specials", () => GetCachedResource("cc_specials").RotateImage90() },
                        { "Folder", () => GetDynamicResource("ClearCaseThumb") },
                        { "Game", () => GetCase("ClearCaseThumb", null, "cc_gamelogo") },
                        { "Games", () => GetCase("ClearCaseThumb", null, "cc_gameslogo") },
                        { "Banner", () => GetCachedResource("DiamondBanner") }
                    };

            }
        }
        #endregion FrameFactories

        /// <summary>
        /// Renders text onto a new transparent bitmap the size of rect, for use as a run-time logo
        /// in GetCase. The caller owns the bitmap; GetCase disposes it once the case is composed.
        /// </summary>
        public static SKBitmap DrawText(Rectangle rect, string text, string font)
        {
            var bitmap = CAHelper.GetNewTransparentImage(rect.Width, rect.Height);
            DrawText(bitmap, rect, text, font);
            return bitmap;
        }

        /// <summary>
        /// Draws the text centred horizontally on the middle of rect. Skia treats the y value as
        /// the text baseline, so adding the text size puts the top of the glyphs roughly at rect.Y.
        /// Example: a rect at X 0, Y 0 with width 600 and MetroFont gives x 300 and a baseline at
        /// 42.
        /// </summary>
        public static void DrawText(SKBitmap bitmap, Rectangle rect, string text, string font)
        {
            using (var paint = new SKPaint())
            {
                // AliceBlue is fully opaque.
                paint.Color = SKColors.AliceBlue;
                // The font parameters must be set before drawing, because the baseline below reads
                // paint.TextSize.
                SetFontParams(paint, font);
                paint.TextAlign = SKTextAlign.Center;
                using (var g = new SKCanvas(bitmap))
                {
                    // The canvas only wraps the bitmap. Disposing the canvas leaves the drawn
                    // pixels in the bitmap, which the caller keeps.
                    g.DrawText(text, rect.X + (rect.Width / 2), rect.Y + paint.TextSize, paint);
                }
            }
        }

        /// <summary>
        /// Loads the typeface from the file that GetFontParam returns for the font, on every call.
        /// Only MetroFont and SubtitleFont set a size, 42 and 28, compared without regard to case;
        /// any other font keeps the paint's current TextSize. Antialiasing is turned on in every
        /// case.
        /// </summary>
        public static void SetFontParams(SKPaint paint, string font)
        {
            paint.Typeface = SKTypeface.FromFile(GetFontParam(font));
            if (font.Equals(MetroFont, StringComparison.OrdinalIgnoreCase))
            {
                paint.TextSize = 42;
            }
            else if (font.Equals(SubtitleFont, StringComparison.OrdinalIgnoreCase))
            {
                paint.TextSize = 28;
            }
            paint.IsAntialias = true;
        }

        #region Private
        /// <summary>
        /// Composes a frame with a bitmap logo; the run-time logo overload of GetCase uses it. A
        /// null logo returns the frame unchanged. The result is the bitmap GetFrame decoded, and
        /// the caller owns it.
        /// </summary>
        private static SKBitmap CreateCase(string root, ColorShift colorShift, SKBitmap logo)
        {
            var wand = GetFrame(root, colorShift);
            
            if (logo != null)
            {
                // Both the source and the destination rectangle start at the origin and span the
                // whole frame.
                var drawingRect = new Rectangle(0, 0, wand.Width, wand.Height);
                wand.DrawImage(logo, drawingRect, drawingRect);
            }
            return wand;
        }

        /// <summary>
        /// Composes a frame with a logo resource. A null, empty or whitespace logo name leaves just
        /// the frame; that is how the one-argument GetCase gets an untinted case with no logo.
        /// </summary>
        private static SKBitmap CreateCase(string root, ColorShift colorShift, string logo)
        {
            var wand = GetFrame(root, colorShift);

            // Apply the logo
            if (!string.IsNullOrWhiteSpace(logo))
            {
                // The logo bitmap, the canvas and the paint are released when this block ends, and
                // the frame keeps the drawn pixels.
                using (var tLogo = GetCachedResource(logo))
                using (var g = new SKCanvas(wand))
                using (var p = new SKPaint())
                {
                    // SrcOver lays the logo over the frame according to the logo's alpha. Drawing
                    // at 0, 0 at the logo's own size places logo resources from the frame's
                    // top-left corner.
                    p.BlendMode = SKBlendMode.SrcOver;
                    g.DrawBitmap(tLogo, 0, 0, p);
                }
            }
            return wand;
        }

        /// <summary>
        /// Loads a base frame. No tint is applied to pixels here. A shift instead selects a
        /// separate resource, named after the base, an underscore and the shift's hash, so each
        /// tint used in the tables needs a matching extracted resource. Example: "Case" with
        /// BDColor reads "Case_" followed by BDColor's hash.
        /// </summary>
        private static SKBitmap GetFrame(string name, ColorShift colorShift)
        {
            if (colorShift != null)
            {
                name = name + "_" + colorShift.GetHash();
            }
            // GetFrame runs only from CreateCase, which runs only inside cache factories, so this
            // message appears only when a case is being built.
            ServerEntryPoint.Instance.Logger.Debug("Getting frame: " + name);
            SKBitmap bitmap = GetCachedResource(name);
            // A null or empty decode result fails here, with the frame name in the message, before
            // any logo is drawn on it.
            if (bitmap == null || bitmap.IsNull || bitmap.IsEmpty)
            {
                throw new Exception($"Frame {name} is null or empty");
            }
            return bitmap;
        }
        #endregion

        /// <summary>
        /// Maps frame types to factories for this instance. LoadInfo replaces it with the style's
        /// table and adds "Folder". It starts empty, so an instance built without LoadInfo has no
        /// entries.
        /// </summary>
        private Dictionary<string, Func<SKBitmap>> _frameFactories = new Dictionary<string, Func<SKBitmap>>();

        /// <summary>
        /// Returns a file path for frameType, building the file at most once for each style and
        /// type. The dictionaries use the default comparer, so the lookup is case-sensitive: "BD"
        /// matches and "bd" does not. A missing type other than "Banner" is retried as "default". A
        /// "Banner" with no entry of its own returns the path of the extracted "Diamond" resource
        /// unchanged.
        /// </summary>
        public override string GetFrameFile(string frameType)
        {
            if (_frameFactories.TryGetValue(frameType, out Func<SKBitmap> factory))
            {
                // The path is keyed by style name and frame type, so "BD" under "Case" and "BD"
                // under "FlatCase" are separate files.
                var outputPath = Plugin.Instance.GetResourceCachePath(Name, frameType);

                // Unlike GetSavedWand, there is no check before taking the lock. Every call,
                // including a cache hit, waits while any frame or case is being written.
                lock (FileLock)
                {
                    if (!FileSystem.FileExists(outputPath))
                    {
                        // Only the directory is created here; the image is encoded straight to the
                        // cache path, not through a temp file.
                        FileSystem.CreateDirectory(Path.GetDirectoryName(outputPath));
                        // The factory's bitmap is disposed once it has been encoded. This method
                        // hands out only the path.
                        using (var bitmap = factory())
                        {
                            var pixels = bitmap.GetPixels();
                            if (pixels == IntPtr.Zero)
                            {
                                throw new Exception("GetPixels returned Zero");
                            }
                            using (var stream = new SKFileWStream(outputPath))
                            {
                                if (!stream.IsValid)
                                {
                                    throw new Exception($"SKFileWStream is not valid for {outputPath}");
                                }
                                // DetectFormat picks the encoding from the output path's
                                // extension, at quality 100 as in GetSavedWand.
                                using (var pixmap = new SKPixmap(bitmap.Info, pixels)) if (!pixmap.Encode(stream, CoverArtBaseEnhancer.DetectFormat(outputPath), 100))
                                {
                                    // The partial file is removed, so it is never taken for a
                                    // finished frame.
                                    stream.Dispose();
                                    FileSystem.DeleteFile(outputPath);
                                    throw new Exception($"SKPixmap.Encode failed to {outputPath}");
                                }
                            }
                        }
                    }
                }
                // Reached on both a cache hit and a fresh build, after the lock has been released.
                return outputPath;
            }

            // Styles whose table has no "Banner" key, such as CD, Stack, Fan, Film, Plaque and
            // Ignore, get the plain Diamond resource here.
            if (frameType == "Banner")
            {
                return Plugin.Instance.GetExtractedResourceFilePath("Diamond");
            }

            // This retry goes only one level deep, because every table LoadInfo assigns has a
            // "default" entry.
            return GetFrameFile("default");
        }

        /// <summary>
        /// Sets the style's layout values and frame table from Name. Each case assigns only some
        /// properties, and the rest keep the values they already had. The styles whose names end in
        /// "Discs" are the only ones that set ChildImageType to Disc.
        /// </summary>
        private void LoadInfo()
        {
            // A null or empty name becomes "Case". A name made only of whitespace matches none of
            // the cases below.
            if (string.IsNullOrEmpty(Name)) { Name = "Case"; }
            switch (Name)
            {
                #region Frames

                // Same settings as Case, plus the disc child type.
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

                // SideCase, SideCaseCDs and SideCaseDiscs share the side-case table and the
                // SideCaseRectangle position with square corners.
                case "SideCase":
                case "SideCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = SideCaseRectangle;
                    RoundCorners = false;
                    _frameFactories = InternalSideCase;
                    break;

                // FlatCaseDiscs differs from FlatCase in two ways: it sets the disc child type and
                // leaves RequiresTransparency unassigned.
                case "FlatCaseDiscs":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Rectangle(0, 77, 574, 642);
                    ChildImageType = ChildImageType.Disc;
                    MultiIndicatorXOffset = 75;
                    MultiIndicatorY = 10;
                    _frameFactories = InternalFlatCase;
                    break;

                case "FlatCase":
                case "FlatCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RequiresTransparency = false;
                    RootPosition = new Rectangle(0, 77, 574, 642);
                    MultiIndicatorXOffset = 75;
                    MultiIndicatorY = 10;
                    _frameFactories = InternalFlatCase;
                    break;

                // OpenCase and OpenCaseDiscs are the only styles that set Is3D and Skew.
                case "OpenCase":
                    Is3D = true;
                    Skew = new SkewRatios(0, 0.144, 1, 0, 0.2, 1, .95, 0.75);
                    FrameOnTop = true;
                    RootPosition = new Rectangle(70, 72, 510, 769);
                    RoundCorners = true;
                    _frameFactories = InternalOpenCase;
                    break;

                // Uses the multi-disc 3D table rather than InternalOpenCase, so only its seven
                // keys have their own frames.
                case "OpenCaseDiscs":
                    Is3D = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(34, 84, 478, 683);
                    Skew = new SkewRatios(0, 0.04, 1, 0, 0, .95, 1, 1);
                    _frameFactories = InternalMultiCase3D;
                    ChildImageType = ChildImageType.Disc;
                    break;

                // MetroCase and MetroCaseCDs are the only styles that set DrawSeasonNumber.
                case "MetroCase":
                case "MetroCaseCDs":
                    Is3D = false;
                    FrameOnTop = false;
                    RequiresTransparency = false;
                    RootPosition = new Rectangle(3, 65, 641, 829);
                    DrawSeasonNumber = true;
                    MultiIndicatorXOffset = 65;
                    MultiIndicatorY = 8;
                    _frameFactories = InternalMetroCase;
                    break;

                // ThickCase and SpineCase place the frame on top while keeping Is3D false, and
                // take their rectangles from the 3D case and spine positions.
                case "ThickCase":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = CaseRectangle3D;
                    _frameFactories = InternalCase3D;
                    MultiIndicatorXOffset = 75;
                    MultiIndicatorY = 20;
                    break;

                case "SpineCase":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = SpineRectangle3D;
                    _frameFactories = InternalSpineCase3D;
                    break;

                // TV is the only style that sets WidthAdjustment.
                case "TV":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(28, 29, 669, 383);
                    WidthAdjustment = 40;
                    // This table is built inline when LoadInfo runs, so each instance gets its
                    // own, and the "Folder" entry added at the end stays private to it.
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("TVMB")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                case "CD":
                    Is3D = false;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(70, 15, 470, 465);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("CD")}
                        };
                    break;

                // Stack and Collage get their frame from GetDynamicResource("Blank"), which falls
                // through CreateImage to the "Blank" resource.
                case "Stack":
                case "Collage":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Rectangle(70, 15, 470, 465);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("Blank")}
                        };
                    break;

                // CaseFan and Fan always use the BD side case, whatever the media tag, because
                // "default" is their only entry.
                case "CaseFan":
                case "Fan":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = SideCaseRectangle;
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("BdSideCase")}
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
                    RootPosition = new Rectangle(95, 32, 553, 348);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("Film")}
                        };
                    break;

                case "Border":
                    Is3D = false;
                    FrameOnTop = false;
                    RootPosition = new Rectangle(13, 18, 554, 351);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("SimpleBorder")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                #endregion Frames

                #region Clear Case

                // ClearCaseDiscs and ClearCase share the rectangle and table. Only ClearCase and
                // ClearCaseCDs set MultiIndicatorY.
                case "ClearCaseDiscs":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners = false;
                    RootPosition = new Rectangle(75, 25, 470, 668);
                    _frameFactories = InternalClearCase;
                    ChildImageType = ChildImageType.Disc;
                    break;

                case "ClearCase":
                case "ClearCaseCDs":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners = false;
                    RootPosition = new Rectangle(75, 25, 470, 668);
                    MultiIndicatorY = 35;
                    _frameFactories = InternalClearCase;
                    break;

                // The thumbnail clear case swaps the width and height of the clear case rectangle,
                // matching the turned images in its table.
                case "ClearCaseThumb":
                    Is3D = false;
                    FrameOnTop = true;
                    RoundCorners = true;
                    RootPosition = new Rectangle(31, 75, 668, 470);
                    _frameFactories = InternalCCRotate;
                    break;

                #endregion Clear Case

                #region Overlays
                // Rounded sets JustRoundCorners with an empty root rectangle and a "BlankOverlay"
                // frame; Plain below does the same with JustOverlays.
                case "Rounded":
                    JustRoundCorners = true;
                    RootPosition = new Rectangle(0, 0, 0, 0);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("BlankOverlay")},
                            { "Game", () => GetDynamicResource("BlankOverlay") },
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                case "Plain":
                    JustOverlays = true;
                    RootPosition = new Rectangle(0, 0, 0, 0);
                    RequiresTransparency = false;
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("BlankOverlay")},
                            { "Game", () => GetDynamicResource("BlankOverlay") },
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                #endregion Overlays

                #region Diamond

                // DiamondDiscs and Diamond differ in the disc child type and in the root
                // rectangle's height, 667 against 665.
                case "DiamondDiscs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(26, 25, 472, 667);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("Diamond")},
                            { "Game", ()=> GetCachedResource("Diamond")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    ChildImageType = ChildImageType.Disc;
                    break;

                case "Diamond":
                case "DiamondCDs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(26, 25, 472, 665);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("Diamond")},
                            { "Game", ()=> GetCachedResource("Diamond")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                case "Polaroid":
                    RoundCorners = false;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(26, 5, 300, 450);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("polaroid")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                // DiamondNoSpace uses the untinted "DiamondNS" resource. The Sapphire styles use
                // "Sapphire", which CreateImage builds as a tinted DiamondNS with the BlankOverlay
                // logo.
                case "DiamondNoSpace":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("DiamondNS")},
                            { "Game", ()=> GetDynamicResource("DiamondNS")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                case "SapphireDiscs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("Sapphire")},
                            { "Game", ()=> GetDynamicResource("Sapphire")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    ChildImageType = ChildImageType.Disc;
                    break;

                case "Sapphire":
                case "SapphireCDs":
                    RoundCorners = true;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(2, 2, 470, 665);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetDynamicResource("Sapphire")},
                            { "Game", ()=> GetDynamicResource("Sapphire")},
                            { "Banner", () => GetCachedResource("DiamondBanner") }
                        };
                    break;

                // Plaque has no Banner entry, so GetFrameFile returns the Diamond path for banner
                // requests.
                case "Plaque":
                    RoundCorners = false;
                    FrameOnTop = true;
                    RootPosition = new Rectangle(83, 83, 382, 585);
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("GlassPlaque")},
                            { "Game", ()=> GetCachedResource("GlassPlaque")}
                        };
                    break;
                #endregion Diamond

                #region Services

                // Ignore uses an empty root rectangle and the "Blank" resource as its only frame.
                case "Ignore":
                    RootPosition = new Rectangle(0, 0, 0, 0);
                    RequiresTransparency = false;
                    _frameFactories = new Dictionary<string, Func<SKBitmap>> {
                            { "default", ()=> GetCachedResource("Blank")}
                        };
                    break;
                    #endregion Services
            }
            // Adds "Folder" as an alias of "default" when the table has no Folder entry. The alias
            // calls the same factory, but GetFrameFile caches it under its own file name. Each
            // table is new for this instance, so this Add never changes another set's table. Name
            // must match one of the cases above: an unmatched name leaves the dictionary empty,
            // and the "default" lookup then throws KeyNotFoundException.
            if (!_frameFactories.ContainsKey("Folder")) { _frameFactories.Add("Folder", _frameFactories["default"]); }
        }
    }
}
