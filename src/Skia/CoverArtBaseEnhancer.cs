/*
 * Produces framed cover art from a source image and writes it to disk. EnhanceImageAsync decodes
 * the input with Decode, passes the bitmap to the subclass hook EnhanceImageAsyncInternal, and
 * encodes the returned bitmap in the format given by the output extension. The protected
 * EnhanceImage overloads do the shared drawing, in this order: pick an image set from the profile,
 * fit the art and a frame together, then add media-info overlays, a multi-version badge, a season
 * caption, a multi-item composite from CreateMultiImage and a final rotation. GetFrameType and
 * GetBestMediaSource choose the frame name from the display media type, container, resolution,
 * codec or file extension. BuildPreviews runs the same path on bundled sample images and items
 * built in memory. Logging, the file system and temp paths come from ServerEntryPoint.Instance,
 * and bundled images are located through Plugin.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoverArt.Drawing;
using CoverArt.Entities;
using CoverArt.Testers;
using Emby.Media.Common.Extensions;
using MediaBrowser.Controller.Drawing;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Audio;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Controller.Entities.TV;
using MediaBrowser.Controller.Library;
using MediaBrowser.Model.Drawing;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Querying;
using SkiaSharp;
using Folder = MediaBrowser.Controller.Entities.Folder;

namespace CoverArt.Skia
{
    /// <summary>
    /// Subclasses supply only EnhanceImageAsyncInternal. Decoding, framing, overlays, composites
    /// and frame-type selection are shared here and rely on the ServerEntryPoint and Plugin
    /// singletons being set up before any member runs.
    /// </summary>
    public abstract class CoverArtBaseEnhancer : ICoverArtEnhancer
    {
        /// <summary>
        /// A Movie that carries its own stream list in CAMediaStreams. BuildPreviews fills that
        /// list so GetDefaultVideoStream can find a video stream for an item that exists only in
        /// memory.
        /// </summary>
        private class DummyMovie : Movie
        {
            public List<MediaStream> CAMediaStreams { get; set; }
        }

        /// <summary>
        /// Decode checks these with LINQ Contains, which compares ordinally and case-sensitively,
        /// so ".PNG" is not in the set. Listed extensions always take the codec path in Decode and
        /// get a non-opaque bitmap, so their alpha channel survives.
        /// </summary>
        private static string[] TransparentImageTypes = new[] { ".png", ".gif", ".webp" };

        protected CoverArtBaseEnhancer(IImageProcessor imageProcessor)
        {
            ImageProcessor = imageProcessor;
        }

        protected IImageProcessor ImageProcessor { get; private set; }

        /// <summary>
        /// Subclass hook that EnhanceImageAsync calls with the decoded input; it returns the bitmap
        /// to encode. EnhanceImageAsync disposes both the input and the returned bitmap once
        /// encoding ends.
        /// </summary>
        protected abstract SKBitmap EnhanceImageAsyncInternal(BaseItem item, SKBitmap originalImage, ImageType imageType, int imageIndex);

        /// <summary>
        /// Maps a file extension to a Skia encoder format, ignoring case. ".JPEG" and ".jpg" both
        /// give Jpeg, and any other or missing extension, such as ".tiff" or none, falls back to
        /// Png. EnhanceImageAsync uses this to pick the output encoding from outputPath.
        /// </summary>
        public static SKEncodedImageFormat DetectFormat(string path)
        {
            var ext = Path.GetExtension(path);

            if (string.Equals(ext, ".gif", StringComparison.OrdinalIgnoreCase))
            {
                return SKEncodedImageFormat.Gif;
            }
            if (string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase))
            {
                return SKEncodedImageFormat.Jpeg;
            }
            if (string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return SKEncodedImageFormat.Jpeg;
            }
            if (string.Equals(ext, ".bmp", StringComparison.OrdinalIgnoreCase))
            {
                return SKEncodedImageFormat.Bmp;
            }
            if (string.Equals(ext, ".webp", StringComparison.OrdinalIgnoreCase))
            {
                return SKEncodedImageFormat.Webp;
            }

            return SKEncodedImageFormat.Png;
        }

        /// <summary>
        /// Opens path as a Skia file stream. If SKFileStream reports itself invalid, the file is
        /// copied to a GUID-named temp file with the same extension and that copy is opened
        /// instead. The second stream is returned without an IsValid check, so callers must check
        /// it; Decode does, and throws.
        /// </summary>
        private static SKFileStream GetSKFileStream(string path)
        {
            ServerEntryPoint.Instance.Logger.Debug("SKFileStream opening {0}", path);
            var stream = new SKFileStream(path);
            if (stream != null && stream.IsValid)
                return stream;

            ServerEntryPoint.Instance.Logger.Debug("SKFileStream had a problem reading {0}. Attempting workaround...", path);

            //this is a copy of the original image in a temp location which skiasharp can read
            string tempCopy = Path.Combine(ServerEntryPoint.Instance.ApplicationPaths.TempDirectory, Guid.NewGuid().ToString() + Path.GetExtension(path));
            // The temp directory is created before the copy so CopyFile has a destination. The
            // overwrite flag only matters if a GUID name repeats.
            ServerEntryPoint.Instance.FileSystem.CreateDirectory(ServerEntryPoint.Instance.FileSystem.GetDirectoryName(tempCopy));

            ServerEntryPoint.Instance.FileSystem.CopyFile(path, tempCopy, true);

            ServerEntryPoint.Instance.Logger.Debug("Creating new SKFileStream with temp path {0}", tempCopy);
            var tempStream = new SKFileStream(tempCopy);
            // The open stream still reads the copy once its name is deleted. Where an open file
            // can't be deleted (Windows), the copy stays behind.
            try { ServerEntryPoint.Instance.FileSystem.DeleteFile(tempCopy); } catch (IOException) { }
            return tempStream;
        }

        /// <summary>
        /// Decodes by one of two routes. Transparent extensions, or forceCleanBitmap, go through
        /// SKCodec into a freshly allocated bitmap sized from the codec info, and origin comes from
        /// the codec. All other input uses SKBitmap.Decode and reports TopLeft. Every failure on
        /// the codec route throws rather than returning null.
        /// </summary>
        internal static SKBitmap Decode(string path, bool forceCleanBitmap, ImageOrientation? orientation, out SKEncodedOrigin origin)
        {
            var transparentFormat = TransparentImageTypes.Contains(Path.GetExtension(path) ?? string.Empty);

            if (transparentFormat || forceCleanBitmap)
            {
                ServerEntryPoint.Instance.Logger.Debug("Opening {0} for decoding with forceCleanBitmap", path);
                // GetSKFileStream may hand back a temp copy that has the same content, so decoding
                // is unaffected by which stream is returned.
                using (var originalStream = GetSKFileStream(path))
                {
                    if (originalStream == null || !originalStream.IsValid)
                    {
                        throw new Exception(string.Format("SKFileStream had an error reading {0}", path));
                    }

                    using (var codec = SKCodec.Create(originalStream))
                    {
                        if (codec != null)
                        {
                            var info = codec.Info;
                            if (!info.IsEmpty)
                            {
                                // create the bitmap
                                var bitmap = new SKBitmap(info.Width, info.Height, !transparentFormat);

                                if (bitmap != null)
                                {
                                    bitmap.SetImmutable();
                                    if (!bitmap.IsNull && !bitmap.IsEmpty)
                                    {
                                        var bitmapInfo = bitmap.Info;
                                        if (!bitmapInfo.IsEmpty)
                                        {
                                            // decode
                                            var pixels = bitmap.GetPixels();

                                            // codec.GetPixels decodes straight into the bitmap's
                                            // memory using the bitmap's own info, so the bitmap's
                                            // colour type sets the decoded layout. A zero pointer
                                            // and a codec result other than Success both end in
                                            // the throw below.
                                            if (!pixels.Equals(IntPtr.Zero) && codec.GetPixels(bitmapInfo, pixels) == SKCodecResult.Success)
                                            {
                                                origin = codec.EncodedOrigin;
                                                return bitmap;
                                            }
                                            bitmap.Dispose();
                                            throw new Exception("Skia error - pixels pointer is zero");
                                        }
                                        bitmap.Dispose();
                                        throw new Exception("Skia error - bitmapInfo is empty");
                                    }
                                }
                                bitmap?.Dispose();
                                throw new Exception("Skia error - bitmap is null or empty");
                            }
                            throw new Exception("Skia error - codecInfo is empty");
                        }
                        throw new Exception("Skia error - codec is null");
                    }
                }
            }

			ServerEntryPoint.Instance.Logger.Debug("Opening {0} for decoding without forceCleanBitmap", path);
            // Fast route with no codec control. Its result is checked below and handed to the
            // codec route when unusable.
            var decodedBitmap = SKBitmap.Decode(path);

            // A failed simple decode retries with forceCleanBitmap true. That route never reaches
            // this branch, so the recursion is at most one level deep.
            if (decodedBitmap == null || decodedBitmap.IsNull || decodedBitmap.IsEmpty)
            {
                return Decode(path, true, orientation, out origin);
            }

            // If we have to resize these they often end up distorted
            if (decodedBitmap.ColorType == SKColorType.Gray8)
            {
                // The using statement disposes the grayscale bitmap once the codec-route decode
                // returns or throws, so only the re-decoded bitmap leaves the method.
                using (decodedBitmap)
                {
                    return Decode(path, true, orientation, out origin);
                }
            }
            decodedBitmap.SetImmutable();
            // SKBitmap.Decode gives no encoded-origin data, so the simple route reports TopLeft.
            origin = SKEncodedOrigin.TopLeft;
            return decodedBitmap;
        }

        /// <summary>
        /// Overload that discards the encoded origin. Every other decode in this class calls it, so
        /// none of them use the origin.
        /// </summary>
        internal static SKBitmap Decode(string path, bool forceCleanBitmap = false)
        {
            return Decode(path, forceCleanBitmap, null, out var origin);
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task, so exceptions reach the caller
        /// directly rather than through the task. The result is encoded at quality 100 in the
        /// format DetectFormat picks for outputPath; for example, "poster.jpg" is written as JPEG
        /// and "poster.tbn" as PNG.
        /// </summary>
        public Task EnhanceImageAsync(BaseItem item,
                string inputPath,
                string outputPath,
                ImageType imageType,
                int imageIndex)
        {
            using (var originalImage = Decode(inputPath, false))
            {
                using (var enhancedImage = EnhanceImageAsyncInternal(item, originalImage, imageType, imageIndex))
                {
                    // The pixel pointer is checked before SKPixmap wraps it. The pixmap borrows
                    // this memory, and it is disposed before enhancedImage, so the pointer stays
                    // valid for the whole Encode call.
                    var pixels = enhancedImage.GetPixels();
                    if (pixels.Equals(IntPtr.Zero))
                    {
                        throw new Exception("Image pixels are zero");
                    }

                    using (var outputStream = new SKFileWStream(outputPath))
                    {
                        // SKFileWStream reports IsValid false when outputPath can't be opened for
                        // writing, and encoding into it would then fail.
                        if (!outputStream.IsValid)
                        {
                            throw new Exception($"Output stream is not valid for {outputPath}");
                        }

                        using (var pixmap = new SKPixmap(enhancedImage.Info, pixels))
                        {
                            if (!pixmap.Encode(outputStream, DetectFormat(outputPath), 100))
                            {
                                throw new Exception($"SKPixmap.Encode failed for {outputPath}");
                            }
                        }
                    }
                }
            }

            return Task.FromResult(true);
        }

        protected ILogger Logger => ServerEntryPoint.Instance.Logger;

        /// <summary>
        /// For a DummyMovie this returns the first video stream in CAMediaStreams, or null when the
        /// list is null or has no video. For any other Video it returns the item's own default
        /// video stream.
        /// </summary>
        private MediaStream GetDefaultVideoStream(Video item)
        {
            var dummyMovie = item as DummyMovie;

            if (dummyMovie != null)
            {
                return dummyMovie.CAMediaStreams?.FirstOrDefault(i => i.Type == MediaStreamType.Video);
            }

            return item.GetDefaultVideoStream();
        }

        /// <summary>
        /// Maps a game's display media type to a frame name for GetGameFrame; for example,
        /// "Ps2Game" gives "PS2" and "DosGame" gives "PC". The dictionary uses the default string
        /// comparer, so keys must match case exactly.
        /// </summary>
        protected readonly Dictionary<string, string> GameTypes = new Dictionary<string, string>
        {
            {"AmigaGame","Game"},
            {"ArcadeGame","Game"},
            {"Atari2600Game","ATARI"},
            {"Atari5200Game","ATARI"},
            {"Atari7800Game","ATARI"},
            {"AtariXeGame","ATARI"},
            {"C64Game","Game"},
            {"ColecovisionGame","Game"},
            {"DosGame","PC"},
            {"DreamcastGame","Game"},
            {"DsGame","NES"},
            {"GameBoyGame","NES"},
            {"GameBoyAdvanceGame","NES"} ,
            {"GameBoyColorGame","NES"},
            {"GameCubeGame","Game"},
            {"GameGearGame","Game"},
            {"GenesisGame","SEGA"},
            {"IntellivisionGame","Game"},
            {"JaguarGame","Game"},
            {"MasterSystemGame","Game"},
            {"N64Game","NES"},
            {"NeoGeoGame","Game"},
            {"NesGame","NES"},
            {"Panasonic3doGame","Game"},
            {"PlayStationPortableGame","PSP"},
            {"Ps2Game","PS2"},
            {"PsOneGame","PS1"},
            {"SaturnGame","Game"} ,
            {"SnesGame","SNES"},
            {"TurboGrafx16Game","Game"},
            {"Vic20Game","Game"},
            {"WindowsGame","PC"},
            {"XboxGame","XBOX"}
        };


        /// <summary>
        /// Renders a preview for itemType from bundled sample art, named by resource key, and an
        /// item built here, then runs the normal EnhanceImage path. With overlays true, the Movie
        /// preview carries streams for the media-info overlays and Season and Specials previews use
        /// season 0 so the Specials overlay applies. An unlisted itemType keeps the plain Movie
        /// item and "ex_movie1", with frameType equal to itemType.
        /// </summary>
        public SKBitmap BuildPreviews(ProfileDefinition profile, string itemType, bool overlays = false)
        {
            var originalImage = "ex_movie1";
            var frameType = itemType;

            var item = (BaseItem)new Movie { Name = "Preview Item" };
            List<SKBitmap> extraSources = null;
            switch (itemType)
            {
                case "Movie":
                    originalImage = "ex_movie1";
                    // The Movie preview always uses the "UHD" frame, whatever the item holds.
                    frameType = "UHD";
                    if (overlays)
                    {
                        var audioStream = new MediaStream() { Type = MediaStreamType.Audio, Codec = "DTS-HD MA" };
                        var subStream = new MediaStream() { Type = MediaStreamType.Subtitle, Language = "eng" };

                        var videoStream = new MediaStream() { Type = MediaStreamType.Video, Codec = "VC-1", AspectRatio = "2.35:1", Width = 1920 };

                        // A DummyMovie is used so GetDefaultVideoStream returns the VC-1 stream,
                        // and the stream list also holds DTS-HD MA audio and an English subtitle.
                        // Width 1920 and aspect 2.35:1 on the video stream feed the codec and
                        // aspect badges.
                        item = new DummyMovie()
                        {
                            Name = "Preview Movie with Overlays",
                            Video3DFormat = Video3DFormat.FullTopAndBottom,
                            CAMediaStreams = new List<MediaStream> { videoStream, audioStream, subStream }
                        };
                    }
                    break;
                case "Series":
                    originalImage = "ex_tvseries";
                    item = new Series { Name = "Preview Series Item" };
                    break;
                case "Game":
                    originalImage = "ex_game";
                    item = new Game() { Name = "Preview Game Item" };
                    break;
                case "Season":
                case "Specials":
                    originalImage = "ex_tvseries";
                    // IndexNumber 0 meets the Specials overlay's check and gives the caption
                    // "Season 0"; without overlays the preview is season 1.
                    item = new Season { Name = "Preview Season Item", IndexNumber = overlays ? 0 : 1 };
                    break;
                case "Episode":
                    originalImage = "ex_episode";
                    item = new Episode { Name = "Preview Episode Item" };
                    break;
                case "Person":
                    originalImage = "ex_person";
                    item = new Person { Name = "Preview Person Item" };
                    break;
                case "Thumb":
                    originalImage = "ex_thumb";
                    item = new Movie { Name = "Preview Thumb Item" };
                    break;
                case "Album":
                    originalImage = "ex_album";
                    item = new MusicAlbum { Name = "Preview Album Item" };
                    break;
                case "Boxset":
                case "Folder":
                case "BoxSet":
                case "Collection":
                    // For collection types, the image set decides between a single cover and a
                    // multi-image composite. Multi previews prepare three child bitmaps here, and
                    // since childImages is then non-null, EnhanceImage does not fetch child images
                    // itself.
                    var set = profile.GetImageSet(itemType);
                    if (set.IsMulti)
                    {
                        originalImage = "ex_collection_main";
                        extraSources = new List<SKBitmap>();
                        // EnhancedPrimary children are sample covers, each fully enhanced with the
                        // "BD" frame; other child types use bundled disc images. Each child loads
                        // in its own try block, so one failure only shortens the list. An empty
                        // list leaves the cover without a composite, because EnhanceImage calls
                        // CreateMultiImage only for a non-empty list.
                        if (set.ChildImageType == ChildImageType.EnhancedPrimary)
                        {
                            try
                            {
                                extraSources.Add(EnhanceImage("ex_collection1", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" }));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }

                            try
                            {
                                extraSources.Add(EnhanceImage("ex_collection2", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" }));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }

                            try
                            {
                                extraSources.Add(EnhanceImage("ex_collection3", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" }));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }
                        }
                        else
                        {
                            try
                            {
                                extraSources.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc1")));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }

                            try
                            {
                                extraSources.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc2")));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }

                            try
                            {
                                extraSources.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc3")));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding child image", ex);
                            }
                        }

                        // Samples are added in ascending order. Reversing them when
                        // OldestCoverFirst is off matches the descending ProductionYear order
                        // EnhanceImage uses for real folders.
                        if (!profile.OldestCoverFirst)
                        {
                            extraSources.Reverse();
                        }
                    }
                    else
                    {
                        originalImage = "ex_movie1";
                    }

                    // The comparison ignores case, so both "BoxSet" and "Boxset" get a BoxSet,
                    // while "Folder" and "Collection" get a plain Folder. Both are Folders, so the
                    // multi-image branch in EnhanceImage can apply to either.
                    if (string.Equals(itemType, "BoxSet", StringComparison.OrdinalIgnoreCase))
                    {
                        item = new BoxSet { Name = "Preview Item" };
                    }
                    else
                    {
                        item = new Folder { Name = "Preview Item" };
                    }
                    break;
            }

            // EnhanceImage disposes the bitmaps in extraSources after composing them.
            return EnhanceImage(originalImage, profile, itemType, frameType, item, extraSources);

        }

        /// <summary>
        /// Decodes the named bundled resource and enhances it. The source is disposed here unless
        /// it is itself the result, as on the early return or in JustOverlays mode, so the caller
        /// owns exactly the returned bitmap. On an exception the source is disposed and the
        /// exception rethrown.
        /// </summary>
        protected SKBitmap EnhanceImage(string originalImage, ProfileDefinition profile, string itemType, string frameType, BaseItem item, List<SKBitmap> childImages = null)
        {
            var source = Decode(Plugin.Instance.GetExtractedResourceFilePath(originalImage));
            try
            {
                var result = EnhanceImage(source, profile, itemType, frameType, item, childImages);
                if (result != source)
                {
                    source.Dispose();
                }

                return result;
            }
            catch
            {
                source.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds the enhanced bitmap. The result may be originalImage itself (zero-size root slot,
        /// or JustOverlays) or a new bitmap, so a caller must compare before disposing the
        /// original, as the string overload does. Rounded and skewed intermediates are disposed
        /// inside. Child bitmaps, whether passed in or fetched, are disposed once CreateMultiImage
        /// has drawn them.
        /// </summary>
        protected SKBitmap EnhanceImage(SKBitmap originalImage, ProfileDefinition profile, string itemType, string frameType, BaseItem item, List<SKBitmap> childImages = null)
        {
            using (new Profiler("image enhance of " + item.Name, Logger))
            {
                var isMulti = false;
                BaseItem[] items = null;

                // AutoThumbMovie is resolved by shape: 1920x1080 art becomes Thumb, while
                // 1000x1500 or square art becomes Movie.
                if (string.Equals(itemType, CAItemType.AutoThumbMovie, StringComparison.OrdinalIgnoreCase))
                {
                    itemType = originalImage.Width > originalImage.Height ? CAItemType.Thumb : CAItemType.Movie;
                }

                // Set Preferences
                var set = profile.GetImageSet(itemType);

                // Banner frames use BannerPosition and every other frame type uses RootPosition.
                // Only this slot is rescaled and drawn into below.
                var workingFramePosition = (frameType == "Banner") ? set.BannerPosition : set.RootPosition;

                Logger.Debug("CoverArt using profile {0} for {1}", profile.Directory, item.Name);

                // Unless the set only rounds corners or only adds overlays, a root slot with zero
                // width or height leaves nothing to frame. The art is then returned untouched,
                // without overlays, badges or rotation.
                if (!set.JustRoundCorners && !set.JustOverlays)
                {
                    if (set.RootPosition.Width == 0 || set.RootPosition.Height == 0)
                    {
                        return originalImage;
                    }
                }

                Size newSize;

                SKBitmap newImage;
                // Collects rounded and skewed intermediates so they can be disposed once drawn,
                // while the caller's original bitmap stays alive.
                var disposable = new List<IDisposable>();

                if (set.JustOverlays)
                {
                    newImage = originalImage;
                    newSize = new Size(newImage.Width, newImage.Height);
                }
                else if (set.JustRoundCorners)
                {
                    // RoundCorners returns a new bitmap, so the result differs from originalImage
                    // and the string overload disposes the decoded source.
                    newImage = originalImage.RoundCorners(40);
                    newSize = new Size(newImage.Width, newImage.Height);
                }
                else
                {
                    var itemFolder = item as Folder;

                    // A composite is built only for folder items whose image set is multi, and
                    // never for a banner frame.
                    isMulti = itemFolder != null && set.IsMulti && frameType != "Banner";

                    // Fetches up to seven children that have a Primary image, ordered by
                    // ProductionYear: ascending when OldestCoverFirst is set, descending
                    // otherwise. BoxSets are excluded unless the set is "Collage". Seven also
                    // matches the number of Collage slots in CreateMultiImage.
                    items = !isMulti ? null : itemFolder.GetItemList(new InternalItemsQuery
                    {
                        ImageTypes = new ImageType[] { ImageType.Primary },
                        OrderBy = new[] { (ItemSortBy.ProductionYear, profile.OldestCoverFirst ? SortOrder.Ascending : SortOrder.Descending) },
                        Limit = 7,
                        ExcludeItemTypes = set.Name == "Collage" ? new string[] { } : new[] { typeof(BoxSet).Name }
                    });

                    // With children, a frameType that isn't already a translated name is replaced
                    // by the frame type of the last child: the newest when ascending, the oldest
                    // when descending. That result is then translated. Without children the given
                    // frameType is translated as is.
                    frameType = isMulti && items.Any() ? !profile.IsTranslated(frameType) ? profile.Translate(GetFrameType(items.Last(), profile)) : profile.Translate(frameType) : profile.Translate(frameType);

                    // Load 'frame'
                    newImage = Decode(set.GetFrameFile(frameType));
                    // newSize starts as the frame's own size and is widened below when the art is
                    // landscape or UseArtAspect is set.
                    newSize = new Size(newImage.Width, newImage.Height);
                    Logger.Debug("CoverArt using frame type {0} from image set {1} for {2}", frameType, set.Name, item.Name);

                    var imgW = originalImage.Width;
                    var imgH = originalImage.Height;

                    if (set.FrameOnTop)
                    {
                        // This widens the frame to fit landscape art, or any art when UseArtAspect
                        // is set; the height stays fixed. For example, take art 1920x1080 (aspect
                        // 1.778) and a slot 800x1200 in a 1000x1500 frame. The slot becomes 2133
                        // wide, sizeRatio is 2.667, the frame becomes 2666 wide, and the slot X is
                        // scaled by the same factor.
                        if (profile.UseArtAspect || imgW > imgH)
                        {
                            var factor = set.Is3D ? 0.75f : 1f;

                            var artAspect = (float)imgW / imgH;
                            newSize.Width = (int)(newSize.Height * artAspect * factor);
                            var newRectangle = workingFramePosition;
                            newRectangle.Width = (int)(workingFramePosition.Height * artAspect * factor);
                            var sizeRatio = (float)newRectangle.Width / workingFramePosition.Width;
                            newSize.Width = (int)(newImage.Width * sizeRatio);

                            newRectangle.X = (int)(newRectangle.X * sizeRatio);
                            workingFramePosition = newRectangle;
                        }

                        // Corners are rounded before the skew, so the 3D skew acts on the already
                        // rounded shape.
                        if (set.RoundCorners)
                        {
                            var roundedImage = originalImage.RoundCorners(10);
                            disposable.Add(roundedImage);
                            originalImage = roundedImage;
                        }
                        if (set.Is3D)
                        {
                            var skewedImage = originalImage.Skew3D(set.Skew);
                            disposable.Add(skewedImage);
                            originalImage = skewedImage;
                        }
                        // Frame-on-top layering: the art goes first onto a transparent canvas of
                        // the new size, then the frame, stretched to that size, is drawn over it
                        // so its opaque parts cover the art's edges. The unscaled frame, oldImage,
                        // is disposed when the block ends.
                        using (var oldImage = newImage)
                        {
                            newImage = CAHelper.GetNewTransparentImage(newSize.Width, newSize.Height);
                            newImage.DrawImage(originalImage, workingFramePosition);

                            using (var resizedOldImage = new SKBitmap(newSize.Width, newSize.Height))
                            {
                                resizedOldImage.SetImmutable();
                                if (!oldImage.ScalePixels(resizedOldImage, SKFilterQuality.High))
                                {
                                    throw new Exception("frame.ScalePixels failed");
                                }

                                newImage.DrawImage(resizedOldImage, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        // Frame-behind layering: the frame bitmap is scaled up first and replaced,
                        // then the art is drawn over the slot, so the art covers the frame where
                        // they overlap.
                        if (profile.UseArtAspect || imgW > imgH)
                        {
                            var factor = set.Is3D ? 0.75f : 1f;

                            var artAspect = (float)imgW / imgH;
                            var newRectangle = workingFramePosition;
                            newRectangle.Width = (int)(workingFramePosition.Height * artAspect * factor);
                            var sizeRatio = (float)newRectangle.Width / workingFramePosition.Width;
                            // Here the 3D factor scales the frame as well as the slot. For
                            // example, with aspect 1.778, a slot 800x1200 and a frame 1000 wide,
                            // 3D gives a slot of 1600, sizeRatio of 2.0 and a frame of 1500.
                            newSize.Width = (int)(newImage.Width * sizeRatio * factor);

                            newRectangle.X = (int)(newRectangle.X * sizeRatio);
                            workingFramePosition = newRectangle;

                            // The resized frame replaces newImage, and the old frame is disposed
                            // straight after, because nothing else holds it.
                            var resized = new SKBitmap(newSize.Width, newSize.Height);
                            resized.SetImmutable();
                            if (!newImage.ScalePixels(resized, SKFilterQuality.High))
                            {
                                throw new Exception("newImage.ScalePixels failed");
                            }

                            newImage.Dispose();
                            newImage = resized;
                        }

                        if (set.RoundCorners)
                        {
                            var roundedImage = originalImage.RoundCorners(10);
                            disposable.Add(roundedImage);
                            originalImage = roundedImage;
                        }
                        if (set.Is3D)
                        {
                            var skewedImage = originalImage.Skew3D(set.Skew);
                            disposable.Add(skewedImage);
                            originalImage = skewedImage;
                        }
                        newImage.DrawImage(originalImage, workingFramePosition);
                    }
                }

                // Intermediates are freed once drawn; newImage holds its own copy of their pixels.
                foreach (var d in disposable)
                {
                    d.Dispose();
                }

                // Overlays are placed against newSize, which is the widened frame size on the
                // framing path and the image size in the two Just modes.
                if (profile.Overlays.Count > 0)
                {
                    ApplyOverlays(profile, item, newImage, newSize);
                }

                var video = item as Video;
                if (video != null)
                {
                    // More than one media source adds the bundled multi_ver badge, placed
                    // MultiIndicatorXOffset pixels in from the right edge and MultiIndicatorY
                    // pixels down.
                    var sources = video.GetMediaSources(true, false);
                    if (sources != null && sources.Count > 1)
                    {
                        using (var multiImage = Decode(Plugin.Instance.GetExtractedResourceFilePath("multi_ver")))
                        {
                            newImage.DrawImage(multiImage, newSize.Width - set.MultiIndicatorXOffset, set.MultiIndicatorY);
                        }
                    }
                }

                // On the framing path frameType is the translated name by now; in the two Just
                // modes it is the raw argument. The caption uses the Season's IndexNumber, so a
                // non-Season item gets "Season " with no number.
                if (frameType == "Season")
                {
                    if (set.DrawSeasonNumber)
                    {
                        using (var seasonImage = ImageSet.DrawText(BaseImageSet.MetroTextRectangle, $"Season {(item as Season)?.IndexNumber}", BaseImageSet.MetroFont))
                        {
                            var r = new Rectangle(0, 0, newImage.Width, newImage.Height);
                            newImage.DrawImage(seasonImage, r, r);
                        }
                    }
                }

                // Supplied children, as from BuildPreviews, are used as given. Otherwise the
                // library children fetched above are loaded through GetImages, blocking on Result.
                // CreateMultiImage may dispose the frame bitmap and return a different one, which
                // becomes newImage.
                if (isMulti)
                {
                    if (childImages == null && items.Length > 0)
                    {
                        childImages = GetImages(items, set.ChildImageType, CancellationToken.None).Result;
                    }
                    if (childImages != null && childImages.Count > 0)
                    {
                        newImage = CreateMultiImage(set.Name, newImage, childImages);

                        foreach (var child in childImages)
                        {
                            child.Dispose();
                        }
                    }
                }

                // Rotation comes last so it turns the frame, overlays, badges and composite
                // together. The unrotated bitmap is disposed.
                if (set.Rotation != 0)
                {
                    var rotated = newImage.Rotate3D(set.Rotation);
                    newImage.Dispose();
                    newImage = rotated;
                }

                return newImage;
            }
        }

        /// <summary>
        /// Draws overlay groups in the fixed order below, each only when the profile has an entry
        /// for it whose Path is not "None"; later groups land over earlier ones at the same
        /// position. The switch has no "Resolution" case, so resolution badges come only from the
        /// Mediainfo group's IncludeTypes.
        /// </summary>
        private void ApplyOverlays(ProfileDefinition profile, BaseItem item, SKBitmap newImage, Size imgSize)
        {
            var overlayOrder = new List<string>();
            overlayOrder.Add("3d");
            overlayOrder.Add("Mediainfo");
            overlayOrder.Add("Resolution");
            overlayOrder.Add("Subtitles");
            overlayOrder.Add("Specials");

            var video = item as Video;

            // source, vStream and fullStreams are filled lazily the first time a group needs them
            // and shared afterwards, so the stream Mediainfo picks also serves Subtitles.
            MediaSourceInfo source = null;
            MediaStream vStream = null;
            List<MediaStream> fullStreams = null;

            // Resolution badges read the item's Width and Height, not the stream's. A null item or
            // a zero width gives no badge.
            int width = item?.Width ?? 0;
            int height = item?.Height ?? 0;

            foreach (var oType in overlayOrder)
            {
                OverlayDefinition curr;
                if (!profile.Overlays.TryGetValue(oType, out curr) || curr.Path == "None")
                {
                    continue;
                }

                // Custom overlays use names under CustomOverlayPath. Otherwise dir is empty, so
                // Path.Combine leaves bare names such as "codec_vc1", which DrawOverlay treats as
                // bundled resources because they contain no separator.
                var dir = curr.Path == "Custom" ? profile.CustomOverlayPath : "";

                switch (oType)
                {
                    case "3d":
                        if ((video == null) || !video.Is3D)
                        {
                            continue;
                        }
                        // A non-custom 3d overlay takes its resource name from the Path setting
                        // itself, with spaces removed and lowercased; for example, "Top Bottom"
                        // gives "topbottom".
                        var toDraw = curr.Path == "Custom" ? Path.Combine(dir, "3d") : curr.Path.Replace(" ", "").ToLower();
                        DrawOverlay(newImage, curr, new[] { toDraw }, imgSize);
                        break;
                    case "Specials":
                        var season = item as Season;
                        if (season == null || season.IndexNumber != 0)
                        {
                            continue;
                        }

                        // As with 3d, a non-custom Specials overlay names its resource after the
                        // Path setting. Only season 0 reaches this point.
                        var toDraw1 = curr.Path == "Custom" ? Path.Combine(dir, "specials") : curr.Path.Replace(" ", "").ToLower();
                        DrawOverlay(newImage, curr, new[] { toDraw1 }, imgSize);
                        break;

                    case "Mediainfo":

                        if (video == null) continue;

                        string file = null;
                        var streams = new List<string>();

                        if (source == null)
                        {
                            source = GetBestMediaSource(video);
                        }

                        // IncludeTypes chooses the badges of the Mediainfo row, which are laid out
                        // left to right in the order of these checks: video codec, extended video
                        // type, resolution, audio codec and language, then aspect.
                        if (curr.IncludeTypes.Contains("Video"))
                        {
                            if (vStream == null)
                            {
                                vStream = source != null ? source.VideoStream : GetDefaultVideoStream(video);
                            }
                            // The video codec is lowercased and hyphens are removed, so "VC-1"
                            // gives "codec_vc1" and a missing codec gives "codec_unknown".
                            file = vStream != null ? Path.Combine(dir, "codec_" + (vStream.Codec ?? "Unknown").ToLower().Replace("-", "").Replace(' ', '_')) : null;
                            if (file != null)
                            {
                                streams.Add(file);
                            }
                        }
                        if (curr.IncludeTypes.Contains("ExtendedVideoType"))
                        {
                            if (vStream == null)
                            {
                                vStream = GetDefaultVideoStream(video);
                            }
                            // The testers run in the order Dolby Vision, HDR10+, HDR, and the
                            // first non-null name wins, so a stream matching several gets only one
                            // badge.
                            if (vStream != null && vStream.AsVideoStream().ExtendedVideoType != ExtendedVideoTypes.None)
                            {
                                file = MediaInfoTester.TestDolbyVision(vStream, dir);
                                if (file == null)
                                    file = MediaInfoTester.TestHdr10Plus(vStream, dir);
                                if (file == null)
                                    file = MediaInfoTester.TestHdr(vStream, dir);
                                if (file != null)
                                {
                                    streams.Add(file);
                                }
                            }
                        }

                        if (curr.IncludeTypes.Contains("Resolution") && width > 0)
                        {
                            // For example, width 3840 gives UHD, 1920x1080 gives 1080, 1280x720
                            // gives 720, and 720x576 gives no badge.
                            file = width >= 2000 ? Path.Combine(dir, "hdtype_UHD") :
                                   width >= 1900 || height >= 1000 ? Path.Combine(dir, "hdtype_1080") :
                                   width >= 1200 || height >= 700 ? Path.Combine(dir, "hdtype_720") :
                                    // For 576 & 480, just go with SD. No more distinctions are needed.
                                    null;
                            if (file != null)
                            {
                                streams.Add(file);
                            }
                        }
                        if (curr.IncludeTypes.Contains("Audio"))
                        {
                            if (fullStreams == null)
                            {
                                fullStreams = source != null ? source.MediaStreams : video?.GetMediaStreams();
                            }

                            // Only the first audio stream counts. Audio hyphens become
                            // underscores, unlike video, so "DTS-HD MA" gives "codec_dts_hd_ma". A
                            // language badge "audio_lang_" plus the language is always added; if
                            // that image doesn't exist, DrawOverlay warns and skips it.
                            var aStream = fullStreams?.FirstOrDefault(s => s.Type == MediaStreamType.Audio);
                            file = aStream != null ? Path.Combine(dir, "codec_" + (aStream.Codec ?? "Unknown").ToLower().Replace('-', '_').Replace(' ', '_')) : null;
                            if (file != null)
                            {
                                streams.Add(file);
                            }
                            if (aStream != null)
                            {
                                streams.Add(Path.Combine(dir, "audio_lang_" + aStream.Language));
                            }
                        }
                        if (curr.IncludeTypes.Contains("Aspect"))
                        {
                            file = null;
                            if (vStream == null)
                            {
                                vStream = source != null ? source.VideoStream : GetDefaultVideoStream(video);
                            }
                            if (vStream != null && !string.IsNullOrWhiteSpace(vStream.AspectRatio))
                            {
                                file = Path.Combine(dir, "aspect_");
                                // "16:9" maps to 185 and "4:3" to 133. Any other ratio keeps its
                                // first four characters minus '.' and ':', so "2.35:1" gives
                                // "235", "1.85:1" gives "185" and "21:9" gives "219".
                                switch (vStream.AspectRatio)
                                {
                                    case "16:9":
                                        file = file + "185";
                                        break;
                                    case "4:3":
                                        file = file + "133";
                                        break;
                                    default:
                                        file = file + vStream.AspectRatio.Substring(0, Math.Min(vStream.AspectRatio.Length, 4)).Replace(".", "").Replace(":", "");
                                        break;
                                }
                            }
                            // With an empty dir, "aspect_" alone is seven characters, so this
                            // check drops a name whose suffix came out empty, as with a ratio of
                            // "::".
                            if ((file != null) && (file.Length > 7))
                            {
                                streams.Add(file);
                            }
                        }

                        // All badges of the group go into a single DrawOverlay call, so they share
                        // one row, one scale and one corner.
                        if (streams.Count > 0)
                        {
                            DrawOverlay(newImage, curr, streams, imgSize);
                        }
                        break;

                    case "Subtitles":

                        if (video == null)
                        {
                            continue;
                        }

                        if (fullStreams == null)
                        {
                            fullStreams = source != null ? source.MediaStreams : video?.GetMediaStreams();
                        }

                        // An external subtitle with a language is preferred, then any subtitle
                        // with a language. Streams without a language never produce an overlay.
                        var subStream = fullStreams?.FirstOrDefault(s => s.Type == MediaStreamType.Subtitle && !string.IsNullOrWhiteSpace(s.Language) && s.IsExternal) ??
                                       fullStreams?.FirstOrDefault(s => s.Type == MediaStreamType.Subtitle && !string.IsNullOrWhiteSpace(s.Language));

                        if (subStream != null)
                        {
                            // "Internal" renders the language as text on the bundled subt graphic
                            // through CreateSubtitle. Any other setting uses an image named subt_
                            // plus the language, for example "subt_eng".
                            if (curr.Path == "Internal")
                            {
                                using (var subImage = CreateSubtitle(subStream.Language))
                                {
                                    DrawOverlay(newImage, curr, new List<string>(), imgSize, subImage);
                                }
                            }
                            else
                            {
                                DrawOverlay(newImage, curr, new List<string> { Path.Combine(dir, "subt_" + subStream.Language) }, imgSize);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new 102x76 transparent bitmap that the caller disposes. The bundled subt
        /// graphic sits at the top left and the language is centred horizontally on x=47 with its
        /// baseline at y=42, in SubtitleFont.
        /// </summary>
        private SKBitmap CreateSubtitle(string language)
        {
            var newSubImage = CAHelper.GetNewTransparentImage(102, 76);
            using (var subtitlePosterGraphic = Decode(Plugin.Instance.GetExtractedResourceFilePath("subt")))
            {
                using (var subtitleGraphicsPaint = new SKPaint() { BlendMode = SKBlendMode.SrcOver })
                {
                    using (var fullSubGraph = new SKCanvas(newSubImage))
                    {
                        fullSubGraph.DrawBitmap(subtitlePosterGraphic, 0, 0, subtitleGraphicsPaint);
                        subtitleGraphicsPaint.Color = SKColors.AliceBlue;

                        subtitleGraphicsPaint.TextAlign = SKTextAlign.Center;

                        ImageSet.SetFontParams(subtitleGraphicsPaint, BaseImageSet.SubtitleFont);
                        fullSubGraph.DrawText(language, 47, 42, subtitleGraphicsPaint);
                    }
                }
            }

            return newSubImage;
        }

        /// <summary>
        /// Lays the named images out left to right on a 650x400 transparent scratch canvas, then
        /// scales the used strip and draws it at one corner of work. Names containing a separator
        /// are read as files under oDef.Path with ".png" added; bare names are bundled resources.
        /// Missing files are warned about and decode failures logged, and both are skipped. If
        /// nothing was drawn, work is left unchanged.
        /// </summary>
        private void DrawOverlay(SKBitmap work, OverlayDefinition oDef, IEnumerable<string> imagePaths, Size imgSize,
                                 SKBitmap explicitImage = null)
        {
            var drawn = false;
            using (var overlayImage = CAHelper.GetNewTransparentImage(650, 400))
            {
                var pos = new Point(0, 0);
                // height starts at 90, so the strip is at least 90 pixels high even when every
                // overlay is smaller; taller overlays raise it.
                var height = 90;

                foreach (var imagePath in imagePaths)
                {
                    string overlayPath = imagePath.Contains("\\") || imagePath.Contains("/")
                        ? Path.Combine(oDef.Path, imagePath + ".png")
                        : Plugin.Instance.GetExtractedResourceFilePath(imagePath);

                    if (overlayPath == null)
                    {
                        continue;
                    }
                    if (!ServerEntryPoint.Instance.FileSystem.FileExists(overlayPath))
                    {
                        Logger.Warn("CoverArt - Undefined overlay type: " + imagePath);
                        continue;
                    }


                    try
                    {
                        using (var overlaySource = Decode(overlayPath))
                        {
                            using (var overlayGraphic = new SKCanvas(overlayImage))
                            {
                                using (var overlayGraphicPaint = new SKPaint() { BlendMode = SKBlendMode.SrcOver })
                                {
                                    overlayGraphic.DrawBitmap(overlaySource, pos.X, pos.Y, overlayGraphicPaint);
                                }
                            }
                            height = Math.Max(height, overlaySource.Height);
                            // Each overlay starts where the previous one ended, so pos.X ends as
                            // the total row width.
                            pos.X = pos.X + overlaySource.Width;
                            drawn = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Error loading overlay: {0}", ex, imagePath);
                    }
                }

                // Only the Subtitles group passes an explicitImage, together with an empty path
                // list. The image is therefore drawn at x=0 and the strip takes exactly its size.
                if (explicitImage != null)
                {
                    using (var overlayGraphic = new SKCanvas(overlayImage))
                    {
                        using (var overlayGraphicPaint = new SKPaint() { BlendMode = SKBlendMode.SrcOver })
                        {
                            overlayGraphic.DrawBitmap(explicitImage, pos.X, pos.Y, overlayGraphicPaint);
                            height = explicitImage.Height;
                            pos.X = explicitImage.Width;
                            drawn = true;
                        }
                    }
                }

                if (height > 0 && drawn)
                {
                    // Determine location
                    var multiplier = imgSize.Height > imgSize.Width ? imgSize.Height / 800f : imgSize.Width / 634f;
                    // For a portrait 1000x1500 target the multiplier is 1500/800 = 1.875, so a
                    // 300x90 strip becomes 562x168. A landscape 1920x1080 target uses 1920/634,
                    // about 3.03.
                    var destSize = new Size { Width = (int)(pos.X * multiplier), Height = (int)(height * multiplier) };
                    // The default is the top left with a 5% margin. Positions not listed below,
                    // such as "Upper Left", keep it.
                    var destPoint = new Point((int)(imgSize.Width * 0.05), (int)(imgSize.Height * 0.05));

                    switch (oDef.Position)
                    {
                        case "Lower Right":
                            // Continuing the 1000x1500 example, Lower Right gives X = 1000 - (562
                            // + 50) = 388 and Y = 1500 - (168 + 75) = 1257.
                            destPoint.X = imgSize.Width - (destSize.Width + (int)(imgSize.Width * 0.05));
                            destPoint.Y = imgSize.Height - (destSize.Height + (int)(imgSize.Height * 0.05));
                            break;
                        case "Upper Right":
                            destPoint.X = imgSize.Width - (destSize.Width + (int)(imgSize.Width * 0.05));
                            destPoint.Y = (int)(imgSize.Height * 0.05);
                            break;
                        case "Lower Left":
                            destPoint.X = (int)(imgSize.Width * 0.05);
                            destPoint.Y = imgSize.Height - (destSize.Height + (int)(imgSize.Height * 0.05));
                            break;
                    }

                    var destRectangle = new Rectangle(destPoint, destSize);
                    var sourceRectangle = new Rectangle(0, 0, pos.X, height);

                    // Only the used part of the scratch canvas, from (0,0) to (pos.X, height), is
                    // copied. Anything drawn past its 650x400 bounds was clipped.
                    work.DrawImage(overlayImage, destRectangle, sourceRectangle);
                }
            }
        }

        /// <summary>
        /// Combines the child bitmaps with the cover according to style. Stack, Collage, Fan and
        /// the Discs styles return a new bitmap and dispose realImage. CaseFan and the CDs styles
        /// draw into realImage and return it. Child sizes come from the first child, and the caller
        /// disposes the children.
        /// </summary>
        private SKBitmap CreateMultiImage(string style, SKBitmap realImage, List<SKBitmap> rootImages)
        {
            var childImageCount = rootImages.Count;
            if (childImageCount < 1)
            {
                return realImage;
            }

            // 65 is the Stack step; the Discs and CDs styles assign their own values.
            var offset = 65;

            var width = rootImages[0].Width;
            var height = rootImages[0].Height;

            SKBitmap reworkImage = null;

            switch (style)
            {
                // Stack uses up to four children. Reversed order draws the last child first at
                // (0,0), so the first child ends up on top at the lower right. Four children at
                // 1000x1500 give a 1195x1695 canvas with steps at 0, 65, 130 and 195. The cover
                // frame itself is dropped.
                case "Stack":
                    var stackCount = Math.Min(rootImages.Count, 4);
                    reworkImage = CAHelper.GetNewTransparentImage(offset * (stackCount - 1) + width, offset * (stackCount - 1) + height);
                    int multiAdd = 0;
                    foreach (var decodeImage in rootImages.Reverse<SKBitmap>().Take(4))
                    {
                        try
                        {
                            reworkImage.DrawImage(decodeImage, new Rectangle(multiAdd, multiAdd, width, height));
                            multiAdd = multiAdd + offset;
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error drawing image", ex);
                        }
                    }

                    realImage.Dispose();
                    break;
                case "Collage":
                    var points = new[]
                                     {
                                         new Point(-70, -75),
                                         new Point(443, -60),
                                         new Point(208, -40),
                                         new Point(-10, 131),
                                         new Point(293, 96),
                                         new Point(479, 115),
                                         new Point(119, 170),
                                     };
                    // Collage shuffles the children and puts up to seven at fixed points on a
                    // 640x360 canvas, each scaled to 300x450 and partly outside the canvas. A
                    // failed draw does not advance next, so the next child takes that slot.
                    rootImages = CommonHelper.RandomPermutation(rootImages);
                    var collageCount = Math.Min(rootImages.Count, 7);
                    reworkImage = CAHelper.GetNewTransparentImage(640, 360);
                    int next = 0;
                    foreach (var decodeImage in rootImages.Take(collageCount))
                    {
                        try
                        {
                            reworkImage.DrawImage(decodeImage, new Rectangle(points[next], new Size(300, 450)));
                            next++;
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error drawing image", ex);
                        }
                    }
                    realImage.Dispose();
                    break;
                case "CaseFan":
                case "Fan":
                    // Fan canvas example: 1000x1500 children have ratio 0.667, so vSpace is 1.35
                    // and the canvas is 1900x2025. A landscape 1500x1000 child gives ratio 1.5 and
                    // vSpace 1.8.
                    float imgRatio = width / (float)height;
                    float vSpace = imgRatio > 1 ? imgRatio * 1.2f : 1.35f;
                    reworkImage = CAHelper.GetNewTransparentImage((int)(width * 1.9), (int)(height * vSpace));
                    var angles = new[] { -20, 0, 20 };
                    var vTranslations = new int[] { (int)(height * 0.1), (int)(height * 0.2), (int)(height * 0.1) };
                    // Up to three children, in reverse order, are rotated by -20, 0 and 20
                    // degrees. With three or more children the x offsets are 0, 40% and 42% of the
                    // width; with two they are 30% and 60%. The y offsets are 10%, 20% and 10% of
                    // the height.
                    var hTranslations = childImageCount > 2 ? new[] { 0, (int)(width * 0.4), (int)(width * 0.42) } : new[] { (int)(width * 0.3), (int)(width * 0.6) };
                    int currPosition = 0;
                    foreach (var decodeImage in rootImages.Reverse<SKBitmap>().Take(3))
                    {
                        try
                        {
                            using (var tempImage = decodeImage.RotateImage(angles[currPosition]))
                            {
                                reworkImage.DrawImage(tempImage, new Rectangle(hTranslations[currPosition], vTranslations[currPosition], decodeImage.Width, decodeImage.Height));
                            }
                            currPosition++;
                            if (currPosition > 2)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error drawing image", ex);
                        }
                    }

                    // CaseFan shrinks the fan into the cover itself, in a rectangle from (10%,
                    // 30%) sized 90% by 70%. For a 1000x1500 cover that is (100, 450) sized
                    // 900x1050, reaching the bottom-right corner. The cover is kept and returned.
                    if (style == "CaseFan")
                    {
                        var nW = realImage.Width;
                        var nH = realImage.Height;
                        var newSize = new Rectangle((int)(nW * 0.1), (int)(nH * 0.3), (int)(nW * 0.9), (int)(nH * 0.7));
                        realImage.DrawImage(reworkImage, newSize);
                        reworkImage.Dispose();
                        reworkImage = realImage;
                    }
                    else
                    {
                        realImage.Dispose();
                    }
                    break;
                case "Discs":
                case "SideCaseDiscs":
                case "OpenCaseDiscs":
                case "SapphireDiscs":
                case "FlatCaseDiscs":
                case "ClearCaseDiscs":
                case "DiamondDiscs":
                    // The canvas is the cover widened by hr: 50 for OpenCaseDiscs, 140 otherwise.
                    // Up to three discs, each scaled to 350x350, are right-aligned and stepped
                    // down by offset. The cover is drawn last at (0,0), so it covers the left part
                    // of the discs.
                    var yOffset = style == "OpenCaseDiscs" ? 55 : style == "SapphireDiscs" ? 25 : 35;
                    var hr = style == "OpenCaseDiscs" ? 50 : 140;
                    var nWidth = realImage.Width + hr;
                    reworkImage = CAHelper.GetNewTransparentImage(nWidth, realImage.Height);
                    // OpenCaseDiscs first puts the bundled caseback, scaled to nWidth by 667, at
                    // (24, 70) behind the discs.
                    if (style == "OpenCaseDiscs")
                    {
                        using (var caseBack = Decode(Plugin.Instance.GetExtractedResourceFilePath("caseback")))
                        {
                            using (var resizedCaseBack = new SKBitmap(nWidth, 667))
                            {
                                resizedCaseBack.SetImmutable();
                                if (!caseBack.ScalePixels(resizedCaseBack, SKFilterQuality.High))
                                {
                                    throw new Exception("ScalePixels failed");
                                }
                                reworkImage.DrawImage(resizedCaseBack, 24, 70);
                            }
                        }
                    }

                    offset = style == "DiamondDiscs" || style == "SapphireDiscs" ? 145 : 160;
                    // With Discs and three children the discs start at y = 35, 195 and 355. With
                    // two they start half a step lower, at 115 and 275, to centre the pair.
                    int nextY = childImageCount > 2 ? yOffset : yOffset + offset / 2;
                    foreach (var decodeImage in rootImages.Reverse<SKBitmap>().Take(3))
                    {
                        try
                        {
                            using (var resizedImage = new SKBitmap(350, 350))
                            {
                                resizedImage.SetImmutable();
                                if (!decodeImage.ScalePixels(resizedImage, SKFilterQuality.High))
                                {
                                    throw new Exception("ScalePixels failed");
                                }

                                reworkImage.DrawImage(resizedImage, nWidth - resizedImage.Width, nextY);
                            }
                            nextY = nextY + offset;
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error processing child image.", ex);
                        }
                    }

                    reworkImage.DrawImage(realImage, 0, 0);
                    realImage.Dispose();
                    break;

                case "CaseCDs":
                case "ClearCaseCDs":
                case "MetroCaseCDs":
                case "SapphireCDs":
                case "SideCaseCDs":
                case "FlatCaseCDs":
                case "DiamondCDs":
                    // CDs are drawn onto the cover. For a 1000x1500 cover, cDiameter is 250 and
                    // the step is 125. Three children give x = 375, 500, 625 at y = 1125 (1188 for
                    // SapphireCDs), so the last disc ends at 875.
                    var nw2 = realImage.Width;
                    var nh2 = realImage.Height;
                    var cDiameter = nh2 / 6;
                    offset = cDiameter / 2;
                    var start = nw2 - rootImages.Count * offset - cDiameter;
                    var startHeight = style == "SapphireCDs" ? nh2 - cDiameter - offset / 2 : nh2 - cDiameter - offset;
                    var counter = 0;
                    foreach (var decodeImage in rootImages.Take(6))
                    {
                        try
                        {
                            // The child bitmaps only set how many discs appear, six at most; each
                            // disc is the bundled blankcd image. When there are more than six
                            // children, the first disc is fadedcd instead.
                            using (var cdImage = counter == 0 && rootImages.Count > 6 ? Decode(Plugin.Instance.GetExtractedResourceFilePath("fadedcd")) : Decode(Plugin.Instance.GetExtractedResourceFilePath("blankcd")))
                            {
                                using (var resizedCdImage = new SKBitmap(cDiameter, cDiameter))
                                {
                                    resizedCdImage.SetImmutable();
                                    if (!cdImage.ScalePixels(resizedCdImage, SKFilterQuality.High))
                                    {
                                        throw new Exception("ScalePixels failed");
                                    }

                                    realImage.DrawImage(resizedCdImage, start, startHeight);
                                }

                                counter++;
                                start = start + offset;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error drawing image", ex);
                        }
                    }
                    reworkImage = realImage;
                    break;
            }
            return reworkImage;
        }

        /// <summary>
        /// Loads one bitmap per item, in item order, and the caller owns them. Failures are logged
        /// and skipped, so the list can be shorter than the items. The await uses
        /// ConfigureAwait(false), which helps when EnhanceImage blocks on Result.
        /// </summary>
        protected async Task<List<SKBitmap>> GetImages(IEnumerable<BaseItem> items, ChildImageType imageType, CancellationToken cancellationToken)
        {
            var images = new List<SKBitmap>();

            foreach (var i in items)
            {
                try
                {
                    switch (imageType)
                    {
                        case ChildImageType.EnhancedPrimary:
                            try
                            {
                                // Plugin produces the child's enhanced primary image and returns
                                // its path, which is decoded here.
                                var enhanced = await Plugin.Instance.GetEnhanceImageAsync(i, ImageType.Primary, cancellationToken).ConfigureAwait(false);
                                images.Add(Decode(enhanced));
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Error adding enhanced image", ex);
                            }
                            break;

                        case ChildImageType.Disc:
                            // Local disc art is scaled to 320x320. Missing or non-local disc art
                            // falls back to the bundled fadedcd image.
                            var discImage = i.GetImageInfo(ImageType.Disc, 0);
                            if (discImage != null && discImage.IsLocalFile)
                            {
                                try
                                {
                                    using (var originalDiscImage = Decode(discImage.Path))
                                    {
                                        var imgCd = new SKBitmap(320, 320);
                                        imgCd.SetImmutable();

                                        if (!originalDiscImage.ScalePixels(imgCd, SKFilterQuality.High))
                                        {
                                            throw new Exception($"ScalePixels failed for {discImage.Path}");
                                        }

                                        images.Add(imgCd);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.ErrorException("Error getting fadedcd", ex);
                                }
                            }
                            else
                            {
                                try
                                {
                                    images.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("fadedcd")));
                                }
                                catch (Exception ex)
                                {
                                    Logger.ErrorException("Error getting fadedcd", ex);
                                }
                            }
                            break;

                        default:
                            // An unsupported image type is caught by the outer catch and logged
                            // once per item, so such a call returns no images.
                            throw new ArgumentOutOfRangeException(nameof(imageType));
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Invalid image: " + i?.ToString(), ex);
                }
            }

            return images;
        }

        /// <summary>
        /// Picks a frame name. Non-video items use their display media type, with games mapped
        /// through GetGameFrame. Videos check, in order: display media type, Bluray or Dvd
        /// container, resolution or codec guessing, ISO container, and finally the file extension.
        /// CoverByDefinition turns disc names into definition names, such as BD into HD and DVD
        /// into SD.
        /// </summary>
        protected string GetFrameType(BaseItem item, ProfileDefinition profile)
        {
            var coverByDefinition = profile != null && profile.CoverByDefinition;
            var useContainer = profile != null && profile.UseContainerType;

            var displayMediaType = Plugin.GetDisplayMediaType(item);

            var video = item as Video;
            if (video == null)
            {
                // Items that are not videos or games only get BD, DVD or UHD from their display
                // media type; anything else gives "default".
                if (item == null) return "default";
                if (!string.Equals(item.MediaType, "Game", StringComparison.OrdinalIgnoreCase))
                {
                    if (displayMediaType == null) return "default";
                    if (displayMediaType.Equals("blu-ray", StringComparison.OrdinalIgnoreCase)) return "BD";
                    if (displayMediaType.Equals("dvd", StringComparison.OrdinalIgnoreCase)) return "DVD";
                    if (displayMediaType.Equals("uhd", StringComparison.OrdinalIgnoreCase)) return "UHD";
                    return "default";
                }
                // A null display media type becomes "-", which is not a GameTypes key, so it
                // yields "Game".
                return GetGameFrame(displayMediaType ?? "-");
            }

            if (displayMediaType != null)
            {
                if (displayMediaType.Equals("blu-ray", StringComparison.OrdinalIgnoreCase))
                {
                    if (!coverByDefinition)
                    {
                        return "BD";
                    }
                    return "HD";
                }
                if (displayMediaType.Equals("dvd", StringComparison.OrdinalIgnoreCase))
                {
                    if (!coverByDefinition)
                    {
                        return "DVD";
                    }
                    return "SD";
                }
                if (displayMediaType.Equals("uhd", StringComparison.OrdinalIgnoreCase))
                {
                    return "UHD";
                }
                if (displayMediaType.Equals("hd-dvd", StringComparison.OrdinalIgnoreCase))
                {
                    if (!coverByDefinition)
                    {
                        return "HDDVD";
                    }
                    return "HD";
                }
                if (!string.IsNullOrEmpty(displayMediaType) && !displayMediaType.Equals("video", StringComparison.OrdinalIgnoreCase) && !displayMediaType.Equals("movie", StringComparison.OrdinalIgnoreCase))
                {
                    // Any display media type other than empty, "video" or "movie" is returned
                    // unchanged and used as the frame name.
                    return displayMediaType;
                }
            }

            // fallback on container type
            if (string.Equals(video.Container, MediaContainer.Bluray.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (!coverByDefinition)
                {
                    return "BD";
                }
                return "HD";
            }
            if (string.Equals(video.Container, MediaContainer.Dvd.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (!coverByDefinition)
                {
                    return "DVD";
                }
                return "SD";
            }
            // Resolution and codec guessing runs only for non-ISO containers while
            // UseContainerType is off. ISO containers and UseContainerType skip straight to the
            // ISO and extension checks.
            if (!string.Equals(video.Container, MediaContainer.DvdIso.ToString(), StringComparison.OrdinalIgnoreCase) && !string.Equals(video.Container, MediaContainer.BlurayIso.ToString(), StringComparison.OrdinalIgnoreCase) && !useContainer)
            {
                // last resort guessing
                var mediaSource = GetBestMediaSource(video);
                var videoStream = mediaSource != null ? mediaSource.VideoStream : GetDefaultVideoStream(video);

                if (coverByDefinition)
                {
                    var videoStreamWidth = videoStream != null ? videoStream.Width : video.Width;
                    var videoStreamHeight = videoStream != null ? videoStream.Height : video.Height;

                    if (videoStreamWidth > 0)
                    {
                        // For example, 3840x2160 gives UHD, 1920x800 and 1280x720 give HD, and
                        // 720x576 gives SD. A missing or zero width moves on to the codec check.
                        if (videoStreamWidth > 2000 || videoStreamHeight > 1100)
                        {
                            return "UHD";
                        }
                        if (videoStreamWidth >= 1000 || videoStreamHeight > 700)
                        {
                            return "HD";
                        }
                        // For 576 & 480, just go with SD. No more distinctions are needed.
                        return "SD";
                    }
                }

                if (videoStream == null)
                {
                    return "default";
                }
                // CodecTag is preferred over Codec, and only its first four characters count,
                // lowercased: "avc1" gives H264, "mpeg2video" becomes "mpeg" and gives MPEG, and
                // "vc-1" gives BD. An unmatched codec is logged and falls through to the
                // extension.
                var codec = videoStream.CodecTag ?? videoStream.Codec ?? "Unknown";
                var l = Math.Min(4, codec.Length);
                Logger.Debug("Codec for {0} is {1}", video.Name, codec);
                switch (codec.Substring(0, l).ToLower())
                {
                    case "xvid":
                        return "XVID";
                    case "h264":
                    case "avc1":
                    case "avc":
                        return "H264";
                    case "h265":
                    case "hevc":
                        return "HEVC";
                    case "divx":
                        return "DIVX";
                    case "mpeg":
                    case "mpg2":
                    case "mpg":
                        return "MPEG";
                    case "vc-1":
                    case "vc1":
                        return "BD";

                }
                Logger.Info("CoverArt could not determine codec - " + codec);
            }

            // really last resort if mediasources aren't present
            if (string.Equals(video.Container, MediaContainer.BlurayIso.ToString(), StringComparison.OrdinalIgnoreCase)) return "BD";
            if (string.Equals(video.Container, MediaContainer.DvdIso.ToString(), StringComparison.OrdinalIgnoreCase)) return "DVD";

            // if all else fails, return extension; none gives "default"
            var ext = Path.GetExtension(video.Path ?? "dummy.default");
            // For example, "movie.mkv" gives "MKV", while a null path reads "dummy.default" and
            // gives "default", which is kept lowercase.
            ext = string.IsNullOrEmpty(ext) ? "default" : ext.Substring(1);
            return ext == "default" ? ext : ext.ToUpper();
        }

        /// <summary>
        /// Returns the media source whose video stream is widest. Streams without a width are
        /// ignored and the earlier source wins a tie. Null comes back when there are no sources or
        /// no video stream has a width; callers then fall back to GetDefaultVideoStream.
        /// </summary>
        protected MediaSourceInfo GetBestMediaSource(Video video)
        {
            var maxWidth = 0;
            MediaSourceInfo bestMediaSource = null;

            var sources = video.GetMediaSources(true, false);
            if (sources != null && sources.Count > 0)
            {
                foreach (var source in sources)
                {
                    foreach (var stream in source.MediaStreams)
                    {
                        if (stream.Type == MediaStreamType.Video && stream.Width != null && stream.Width > maxWidth)
                        {
                            maxWidth = stream.Width.Value;
                            bestMediaSource = source;
                        }
                    }
                }
            }
            return bestMediaSource;
        }

        /// <summary>
        /// Looks the display media type up in GameTypes and falls back to "Game" for an unknown
        /// type.
        /// </summary>
        protected string GetGameFrame(string displayMediaType)
        {
            return GameTypes.GetValueOrDefault(displayMediaType, "Game");
        }
    }
}
