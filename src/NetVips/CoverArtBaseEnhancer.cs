/*
 * Wraps cover art with NetVips. It loads a source picture, places it inside a frame picked from
 * the active profile's image set, then draws overlay badges, a multi-version marker, season text,
 * a collage of child images for folders, and an optional rotation. EnhanceImageAsync is the
 * file-to-file entry point: it decodes the input, passes it to the subclass's
 * EnhanceImageAsyncInternal, and encodes the result in the format implied by the output extension.
 * The protected EnhanceImage overloads hold the shared pipeline for subclasses and for
 * BuildPreviews, which runs the same pipeline on bundled sample resources and hand-built items.
 * GetFrameType and GetBestMediaSource turn an item's media type, container, resolution and codec
 * into the frame name used for translation. Images move between these methods with explicit
 * ownership: each step either disposes the image it replaces or hands it on to the caller.
 */
using CoverArt.Drawing;
using CoverArt.Entities;
using CoverArt.Testers;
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
using Emby.Media.Common.Extensions;
using NetVips;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CoverArt.NetVips
{
    /// <summary>
    /// Subclasses supply only EnhanceImageAsyncInternal. Decoding, writing and disposing the input
    /// and output images are done by EnhanceImageAsync, which wraps both in using blocks.
    /// </summary>
    public abstract class CoverArtBaseEnhancer : ICoverArtEnhancer
    {
        /// <summary>
        /// Gets the decoded input, which the caller owns and disposes. The returned image is
        /// disposed by EnhanceImageAsync once it has been written.
        /// </summary>
        protected abstract Image EnhanceImageAsyncInternal(BaseItem item, Image originalImage, MediaBrowser.Model.Entities.ImageType imageType, int imageIndex);

        /// <summary>
        /// Set only by the constructor through the private setter, and exposed to subclasses.
        /// </summary>
        protected MediaBrowser.Controller.Drawing.IImageProcessor ImageProcessor { get; private set; }

        /// <summary>
        /// Lookup table for GetGameFrame. It maps a game's display media type to the frame name
        /// passed to profile translation. Keys use the default case-sensitive string comparer, and
        /// any key not listed falls back to "Game".
        /// </summary>
        protected readonly Dictionary<string, string> GameTypes = new Dictionary<string, string>
        {
            { "AmigaGame", "Game" }, { "ArcadeGame", "Game" }, { "Atari2600Game", "ATARI" }, { "Atari5200Game", "ATARI" },
            { "Atari7800Game", "ATARI" }, { "AtariXeGame", "ATARI" }, { "C64Game", "Game" }, { "ColecovisionGame", "Game" },
            { "DosGame", "PC" }, { "DreamcastGame", "Game" }, { "DsGame", "NES" }, { "GameBoyGame", "NES" }, { "GameBoyAdvanceGame", "NES" },
            { "GameBoyColorGame", "NES" }, { "GameCubeGame", "Game" }, { "GameGearGame", "Game" }, { "GenesisGame", "SEGA" }, { "IntellivisionGame", "Game" },
            { "JaguarGame", "Game" }, { "MasterSystemGame", "Game" }, { "N64Game", "NES" }, { "NeoGeoGame", "Game" }, { "NesGame", "NES" },
            { "Panasonic3doGame", "Game" }, { "PlayStationPortableGame", "PSP" }, { "Ps2Game", "PS2" }, { "PsOneGame", "PS1" }, { "SaturnGame", "Game" },
            { "SnesGame", "SNES" }, { "TurboGrafx16Game", "Game" }, { "Vic20Game", "Game" }, { "WindowsGame", "PC" }, { "XboxGame", "XBOX" }
        };

        protected CoverArtBaseEnhancer(IImageProcessor imageProcessor)
        {
            ImageProcessor = imageProcessor;
        }

        /// <summary>
        /// Returns the extension with its leading dot, for example "cover.jpg" gives ".jpg", or an
        /// empty string when the path has none. EnhanceImageAsync passes this straight to
        /// WriteToStream as the output format.
        /// </summary>
        public static string DetectFormat(string path)
        {
            return Path.GetExtension(path);
        }

        /// <summary>
        /// Loads the file straight through Image.NewFromFile. Only the path affects the result.
        /// </summary>
        internal static Image Decode(String path, bool forceCleanBitmap, ImageOrientation? orientation)
        {
            return Image.NewFromFile(path);
        }

        /// <summary>
        /// Decodes an image from a file.
        /// </summary>
        /// <param name="path">The path of the image file.</param>
        /// <param name="forceCleanBitmap">Unused.</param>
        /// <returns>The decoded image.</returns>
        internal static Image Decode(String path, bool forceCleanBitmap = false)
        {
            // Convenience overload that passes no orientation.
            return Decode(path, forceCleanBitmap, null);
        }

        /// <summary>
        /// Enhances the image async.
        /// </summary>
        public Task EnhanceImageAsync(BaseItem item, string inputPath, string outputPath, MediaBrowser.Model.Entities.ImageType imageType, int imageIndex)
        {
            // The source comes from the path the caller gives. The using blocks dispose it, the
            // enhanced image and the stream in reverse order, even when writing throws.
            using (var originalImage = Image.NewFromFile(inputPath))
            {
                using (var newImage = this.EnhanceImageAsyncInternal(item, originalImage, imageType, imageIndex))
                {
                    // File.Create truncates an existing file at outputPath or creates a new one
                    // before anything is encoded.
                    using (var outputStream = File.Create(outputPath))
                    {
                        if (!outputStream.CanWrite)
                        {
                            throw new Exception($"Output stream is not valid for {outputPath}");
                        }

                        try
                        {
                            // NetVips picks the encoder from the extension string, so the output
                            // format follows the output path and not the input.
                            newImage.WriteToStream(outputStream, DetectFormat(outputPath));
                        }
                        catch (VipsException)
                        {
                            // A libvips write error is rethrown as a plain Exception naming the
                            // output path. Other exception types pass through unchanged.
                            throw new Exception($"Image Write failed for {outputPath}");
                        }
                    }
                }
            }

            // All work has already run synchronously, so the task returned is already complete.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Read from the ServerEntryPoint singleton on every access, so the entry point must be set
        /// up before any enhancement runs.
        /// </summary>
        protected MediaBrowser.Model.Logging.ILogger Logger { get { return ServerEntryPoint.Instance.Logger; } }

        /// <summary>
        /// Preview items built by BuildPreviews carry their streams in CAMediaStreams. For them
        /// this returns the first video stream, or null when the list is absent. Every other video
        /// uses its own default stream.
        /// </summary>
        private MediaStream GetDefaultVideoStream(Video item)
        {
            var dummyMovie = item as DummyMovie;
            if (dummyMovie != null)
            {
                if (dummyMovie.CAMediaStreams != null)
                {
                    return dummyMovie.CAMediaStreams.FirstOrDefault(i => i.Type == MediaBrowser.Model.Entities.MediaStreamType.Video);
                }

                return null;
            }

            return item.GetDefaultVideoStream();
        }

        /// <summary>
        /// Very simple code to create a series of sample images for the cover art depending on what you ask for
        /// </summary>
        public Image BuildPreviews(ProfileDefinition profile,  string itemType, bool overlays = false)
        {
            // Defaults used when itemType matches no case: the movie sample, a plain Movie item,
            // and a frame type equal to the raw itemType.
            string originalImage = "ex_movie1";
            string frameType = itemType;
            BaseItem item = new Movie { Name = "Preview Item" };
            List<Image> childImages = null;

            switch (itemType)
            {
                case "Movie":
                    originalImage = "ex_movie1";
                    // Movie previews always use the "UHD" frame, whatever frame type the caller
                    // might expect.
                    frameType = "UHD";

                    // With overlays requested, the preview becomes a DummyMovie with a video,
                    // audio and subtitle stream and a side-by-side 3D format. This lets the 3D,
                    // Mediainfo and Subtitles overlay paths in ApplyOverlays find data.
                    if (overlays)
                    {
                        MediaStream audioStream = new MediaStream { Type = MediaStreamType.Audio, Codec = "DTS-HD MA" };
                        MediaStream subStream = new MediaStream { Type = MediaStreamType.Subtitle, Language = "eng" };
                        MediaStream videoStream = new MediaStream { Type = MediaStreamType.Video, Codec = "VC-1", AspectRatio = "2.35:1", Width = 1920 };
                        item = new DummyMovie { Name = "Preview Movie with Overlays", Video3DFormat = Video3DFormat.FullSideBySide, CAMediaStreams = new List<MediaStream> { videoStream, audioStream, subStream } };
                    }
                    break;
                case "Series":
                    originalImage = "ex_tvseries";
                    item = new Series { Name = "Preview Series Item" };
                    break;
                case "Game":
                    originalImage = "ex_game";
                    item = new Game { Name = "Preview Game Item" };
                    break;
                case "Season":
                case "Specials":
                    originalImage = "ex_tvseries";
                    // For both Season and Specials, asking for overlays sets IndexNumber to 0.
                    // That is the exact condition the "Specials" overlay in ApplyOverlays checks
                    // for.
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
                    // The image set is looked up with the raw itemType, so each of these four
                    // spellings can map to its own set in the profile.
                    var imageSet = profile.GetImageSet(itemType);

                    if (imageSet.IsMulti)
                    {
                        originalImage = "ex_collection_main";
                        childImages = new List<Image>();

                        // Each child is enhanced on its own through the Movie image set with a
                        // "BD" frame. Every add has its own try, so one failing resource only
                        // leaves the collage with fewer children.
                        if (imageSet.ChildImageType == ChildImageType.EnhancedPrimary)
                        {
                            try { childImages.Add(EnhanceImage("ex_collection1", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" })); }
                            catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                            try { childImages.Add(EnhanceImage("ex_collection2", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" })); }
                            catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                            try { childImages.Add(EnhanceImage("ex_collection3", profile, "Movie", "BD", new Movie { Name = "Preview Collection Item" })); }
                            catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                        }
                        else
                        {
                            // Disc-style sets use bundled disc pictures as children, with no
                            // further enhancement.
                            try { childImages.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc1"))); } catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                            try { childImages.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc2"))); } catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                            try { childImages.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("ex_disc3"))); } catch (Exception e) { Logger.ErrorException("Error adding child image", e); }
                        }

                        // The children are added oldest to newest. They are reversed unless the
                        // profile wants the oldest cover first, which matches the year ordering
                        // EnhanceImage uses for real child items.
                        if (!profile.OldestCoverFirst)
                        {
                            childImages.Reverse();
                        }
                    }
                    else
                    {
                        originalImage = "ex_movie1";
                    }

                    // The comparison ignores case, so both "Boxset" and "BoxSet" build a BoxSet
                    // item. Only "Folder" and "Collection" get a plain Folder.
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

            // The children are passed in as already decoded, so EnhanceImage does not load child
            // images for the preview folder itself.
            return EnhanceImage(originalImage, profile, itemType, frameType, item, childImages);
        }

        /// <summary>
        /// Loads a bundled resource by name and runs the image overload on it. The loaded source is
        /// disposed only when the result is a different instance. The image overload can return its
        /// input unchanged, and disposing it then would hand the caller a dead image.
        /// </summary>
        protected Image EnhanceImage(string originalImage, ProfileDefinition profile, string itemType, string frameType, BaseItem item, List<Image> childImages = null)
        {
            Image o = Image.NewFromFile(Plugin.Instance.GetExtractedResourceFilePath(originalImage));
            try
            {
                Image n = EnhanceImage(o, profile, itemType, frameType, item, childImages);
                if (n != o)
                    o.Dispose();
                return n;
            }
            catch
            {
                o.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Core pipeline. originalImage stays owned by the caller, while the returned image belongs
        /// to the caller and may be that same instance. A non-null childImages list is consumed: in
        /// the multi-image path it is drawn and then disposed here.
        /// </summary>
        protected Image EnhanceImage(Image originalImage, ProfileDefinition profile, string itemType, string frameType, BaseItem item, List<Image> childImages = null)
        {
            // The whole enhancement runs inside a Profiler scope labelled with the item name and
            // given the logger.
            using (new Profiler("image enhance of " + item.Name, Logger))
            {
                var isMultiImage = false;
                BaseItem[] items = null;

                // Auto mode picks the set from the picture's shape. A 1920x1080 picture uses the
                // Thumb set, while a square or portrait one uses the Movie set.
                if (string.Equals(itemType, CAItemType.AutoThumbMovie, StringComparison.OrdinalIgnoreCase))
                {
                    itemType = originalImage.Width > originalImage.Height ? CAItemType.Thumb : CAItemType.Movie;
                }

                var imageSet = profile.GetImageSet(itemType);
                // The raw frameType is compared before any translation. "Banner" selects the
                // banner rectangle; everything else draws into the root rectangle.
                var outputFrame = frameType == "Banner" ? imageSet.BannerPosition : imageSet.RootPosition;

                Logger.Debug("CoverArt using profile {0} for {1}", profile.Directory, item.Name);

                // When the set does full framing but defines no drawing area, the input is
                // returned untouched. No frame file is loaded, and no overlays or rotation are
                // applied.
                if (!imageSet.JustRoundCorners && !imageSet.JustOverlays)
                {
                    if (imageSet.RootPosition.Width == 0 || imageSet.RootPosition.Height == 0)
                    {
                        return originalImage;
                    }
                }

                Size newSize;
                Image work;
                var toDispose = new List<IDisposable>();
                // No copy is made here. work is the caller's image until a later DrawImage call
                // with ref replaces it.
                if (imageSet.JustOverlays)
                {
                    work = originalImage;
                    newSize = new Size(work.Width, work.Height);
                }
                else if (imageSet.JustRoundCorners)
                {
                    // A radius of 40 gives a new image, which becomes the result in place of the
                    // frame.
                    work = CAHelper.RoundCorners(originalImage, 40);
                    newSize = new Size(work.Width, work.Height);
                }
                else
                {
                    // Only folders using a multi-image set build a collage, and never for the
                    // banner frame.
                    isMultiImage = item is MediaBrowser.Controller.Entities.Folder && imageSet.IsMulti && frameType != "Banner";

                    // This requests at most seven children, which matches the seven collage slots.
                    // It asks for items having a primary image, sorted by ProductionYear in the
                    // profile's direction. BoxSets are excluded for every set except "Collage".
                    items = isMultiImage ? ((MediaBrowser.Controller.Entities.Folder)item).GetItemList(new MediaBrowser.Controller.Entities.InternalItemsQuery { ImageTypes = new[] { ImageType.Primary }, OrderBy = new[] { ("ProductionYear", profile.OldestCoverFirst ? SortOrder.Ascending : SortOrder.Descending) }, Limit = 7, ExcludeItemTypes = imageSet.Name == "Collage" ? new string[0] : new[] { typeof(MediaBrowser.Controller.Entities.BoxSet).Name } }) : null;

                    // For a collage with children, an untranslated frame type is taken from the
                    // last child. With OldestCoverFirst the query sorts years ascending, so the
                    // last child is the newest; otherwise it is the oldest. A frame type the
                    // profile already knows is translated directly.
                    frameType = isMultiImage && items.Any()
                        ? !profile.IsTranslated(frameType) ? profile.Translate(GetFrameType(items.Last(), profile)) : profile.Translate(frameType)
                        : profile.Translate(frameType);
                    // The frame's own pixel size becomes the canvas size. Every later position,
                    // including overlays and the multi-version marker, is measured against
                    // newSize.
                    work = Image.NewFromFile(imageSet.GetFrameFile(frameType));
                    newSize = new Size(work.Width, work.Height);

                    Logger.Debug("CoverArt using frame type {0} from image set {1} for {2}", frameType, imageSet.Name, item.Name);

                    // placing cover art on top
                    int width = originalImage.Width;
                    int height = originalImage.Height;

                    // Frame-on-top sets draw the artwork first on a clear canvas and then lay the
                    // frame over it, so transparent holes in the frame show the art.
                    if (imageSet.FrameOnTop)
                    {
                        // The drawing rectangle is resized to the art's aspect, and the whole
                        // frame is scaled by the same factor. Example: a frame 300 wide with a
                        // 100x150 rectangle at X 20 and 1600x900 art gives an inner width of 266
                        // and a ratio of 2.66. The frame becomes 798 wide and the rectangle moves
                        // to X 53.
                        if (profile.UseArtAspect || width > height)
                        {
                            // 3D sets narrow the art to three quarters of its flat width, leaving
                            // room for the skew.
                            float d = imageSet.Is3D ? 0.75f : 1f;
                            float aRatio = (float)width / (float)height;
                            newSize.Width = (int)(newSize.Height * aRatio * d);

                            var innerRectangle = outputFrame;
                            innerRectangle.Width = (int)(outputFrame.Height * aRatio * d);
                            float sizeRatio = (float)innerRectangle.Width / (float)outputFrame.Width;
                            newSize.Width = (int)((float)work.Width * sizeRatio);
                            innerRectangle.X = (int)(innerRectangle.X * sizeRatio);
                            outputFrame = innerRectangle;
                        }

                        // corners
                        if (imageSet.RoundCorners)
                        {
                            // The rounded copy replaces the local reference and is listed in
                            // toDispose. The caller's original image is never disposed here.
                            var roundedCorners = CAHelper.RoundCorners(originalImage, 10);
                            toDispose.Add(roundedCorners);
                            originalImage = roundedCorners;
                        }

                        // 3D skew
                        if (imageSet.Is3D)
                        {
                            // The skewed copy is also tracked, so the rounded intermediate and the
                            // skewed result are both released after drawing.
                            var skewed = CAHelper.Skew3D(originalImage, imageSet.Skew);
                            toDispose.Add(skewed);
                            originalImage = skewed;
                        }

                        // draw movie frame the top
                        using (var frameOnTop = work)
                        {
                            work = CAHelper.GetNewTransparentImage(newSize.Width, newSize.Height);

                            // The art goes down first inside the adjusted rectangle.
                            CAHelper.DrawImage(ref work, originalImage, outputFrame, Logger);

                            // Size.Force stretches the frame to exactly newSize, ignoring its own
                            // aspect, so it lines up with the rectangle scaled above. It is then
                            // drawn over the art at the origin.
                            using (var resized = frameOnTop.ThumbnailImage(newSize.Width, newSize.Height, size: global::NetVips.Enums.Size.Force))
                            {
                                CAHelper.DrawImage(ref work, resized, 0, 0, Logger);
                            }
                        }
                    }
                    else
                    {
                        // resize to aspect
                        if (profile.UseArtAspect || width > height)
                        {
                            // Same aspect fit as the frame-on-top path, but the frame is resized
                            // rather than redrawn. Here d feeds into sizeRatio and is multiplied
                            // in once more for the frame width.
                            var innerRectangle = outputFrame;
                            float d = imageSet.Is3D ? 0.75f : 1f;
                            float aRatio = (float)width / (float)height;
                            innerRectangle.Width = (int)(outputFrame.Height * aRatio * d);
                            float sizeRatio = (float)innerRectangle.Width / (float)outputFrame.Width;
                            newSize.Width = (int)((float)work.Width * sizeRatio * d);
                            innerRectangle.X = (int)(innerRectangle.X * sizeRatio);

                            // The resized frame replaces work, and the original frame is disposed
                            // at once because nothing else refers to it.
                            Image resized = work.ThumbnailImage(newSize.Width, newSize.Height, global::NetVips.Enums.Size.Force);
                            work.Dispose();
                            work = resized;
                            outputFrame = innerRectangle;
                        }

                        // corners
                        if (imageSet.RoundCorners)
                        {
                            var roundedCorners = CAHelper.RoundCorners(originalImage, 10);
                            toDispose.Add(roundedCorners);
                            originalImage = roundedCorners;
                        }

                        // 3D skew
                        if (imageSet.Is3D)
                        {
                            var skewed = CAHelper.Skew3D(originalImage, imageSet.Skew);
                            toDispose.Add(skewed);
                            originalImage = skewed;
                        }

                        // In this layout the art is drawn over the frame.
                        CAHelper.DrawImage(ref work, originalImage, outputFrame, Logger);
                    }
                }

                // The intermediates are disposed only after they have been drawn into work, since
                // drawing needs them alive.
                foreach (var thingToDispose in toDispose)
                {
                    thingToDispose.Dispose();
                }

                // Overlays are scaled against newSize. That is the frame size, or the picture's
                // own size in the overlay-only and round-corner-only modes.
                if (profile.Overlays.Count > 0)
                {
                    ApplyOverlays(profile, item, ref work, newSize);
                }

                var video = item as MediaBrowser.Controller.Entities.Video;
                if (video != null)
                {
                    // Sources are fetched again here and not reused from ApplyOverlays. Any video
                    // with more than one source gets the multi-version badge, placed
                    // MultiIndicatorXOffset pixels in from the right edge.
                    var sources = video.GetMediaSources(true);

                    if (sources != null && sources.Count > 1)
                    {
                        using (var multiver = Image.NewFromFile(Plugin.Instance.GetExtractedResourceFilePath("multi_ver")))
                        {
                            CAHelper.DrawImage(ref work,
                                multiver,
                                newSize.Width - imageSet.MultiIndicatorXOffset,
                                imageSet.MultiIndicatorY,
                                Logger);
                        }
                    }
                }

                // frameType holds the translated name at this point in the full framing path, so
                // only a translation that comes out as "Season" draws the number.
                if (frameType == "Season" && imageSet.DrawSeasonNumber)
                {
                    // The text is rendered into the set's text rectangle and then drawn at full
                    // canvas size with matching source and target rectangles, which keeps its
                    // pixel position unchanged.
                    using (var t = ImageSet.DrawText(BaseImageSet.MetroTextRectangle,
                        String.Format("Season {0}", (item as MediaBrowser.Controller.Entities.TV.Season).IndexNumber),
                        BaseImageSet.MetroFont))
                    {
                        Rectangle r = new Rectangle(0, 0, work.Width, work.Height);
                        CAHelper.DrawImage(ref work, t, r, r, Logger);
                    }
                }

                if (isMultiImage)
                {
                    // both images to the picture

                    if (childImages == null && items.Length > 0)
                    {
                        // Children are fetched only when none were supplied. The async loader is
                        // blocked on with Result, which also makes this method wait for every
                        // child's enhancement.
                        childImages = this.GetImages(items, imageSet.ChildImageType, CancellationToken.None).Result;
                    }

                    if (childImages != null && childImages.Count > 0)
                    {
                        // build multiple disc image
                        work = CreateMultiImage(imageSet.Name, work, childImages);

                        foreach (var c in childImages)
                            c.Dispose();
                    }
                }

                // rotate
                if (imageSet.Rotation != 0)
                {
                    // The rotated image replaces work, and the unrotated one is disposed.
                    Image rotateImage = CAHelper.Rotate3D(work, imageSet.Rotation, Logger);
                    work.Dispose();
                    work = rotateImage;
                }

                return work;
            }
        }

        /// <summary>
        /// Draws the profile's overlays in a fixed order, so when positions overlap a later overlay
        /// ends up on top of an earlier one. newImage can be replaced on each draw.
        /// </summary>
        private void ApplyOverlays(ProfileDefinition profile, BaseItem item, ref Image newImage, Size imgSize)
        {
            var overlaySortOrder = new List<string>();
            overlaySortOrder.Add("3d");
            overlaySortOrder.Add("Mediainfo");
            overlaySortOrder.Add("Resolution");
            overlaySortOrder.Add("Subtitles");
            overlaySortOrder.Add("Specials");
            var video = item as MediaBrowser.Controller.Entities.Video;
            // These caches are filled on first need and shared across overlay codes, so the best
            // source and stream lists are worked out at most once per call in most paths.
            MediaSourceInfo bestMediaSource = null;
            MediaStream defaultVideoStream = null;
            List<MediaStream> mediaStreams = null;

            // The resolution badges use the item's own Width and Height, not the stream's. A
            // missing item counts as zero width, which skips the badge.
            int origXResolution = item == null ? 0 : item.Width;
            int origYResolution = item == null ? 0 : item.Height;

            foreach (var code in overlaySortOrder)
            {
                OverlayDefinition o;

                // A definition whose Path is "None" switches that overlay off.
                if (profile.Overlays.TryGetValue(code, out o) && o.Path != "None")
                {
                    // Names from a custom directory are combined with that directory. With an
                    // empty prefix, Path.Combine returns the bare name, which DrawOverlay then
                    // resolves as a bundled resource.
                    var customOverlayPath = o.Path == "Custom" ? profile.CustomOverlayPath : "";

                    switch (code)
                    {
                        case "3d":
                            {
                                if (video == null || !video.Is3D)
                                {
                                    continue;
                                }

                                // Without a custom directory, the resource name is the Path value
                                // with its spaces removed and lowercased, for example "Blue 3D"
                                // becomes "blue3d".
                                DrawOverlay(ref newImage,
                                    o,
                                    new[]
                                    {
                                        o.Path == "Custom"
                                            ? System.IO.Path.Combine(customOverlayPath, "3d")
                                            : o.Path.Replace(" ", "").ToLower()
                                    },
                                    imgSize);
                            }

                            break;
                        case "Specials":
                            {
                                var season = item as Season;

                                // Only season zero, the specials season, gets this badge.
                                if (season == null || season.IndexNumber != 0)
                                {
                                    continue;
                                }

                                DrawOverlay(ref newImage,
                                    o,
                                    new[]
                                    {
                                        o.Path == "Custom"
                                            ? System.IO.Path.Combine(customOverlayPath, "specials")
                                            : o.Path.Replace(" ", "").ToLower()
                                    },
                                    imgSize);
                            }

                            break;
                        case "Mediainfo":
                            {
                                if (video == null)
                                {
                                    continue;
                                }
                                // Every media info badge collected here is drawn side by side as
                                // one strip in the definition's position.
                                var overlays = new List<string>();
                                if (bestMediaSource == null)
                                {
                                    // The widest video stream across all sources decides which
                                    // source's streams are described.
                                    bestMediaSource = GetBestMediaSource(video);
                                }
                                
                                if (o.IncludeTypes.Contains("Video"))
                                {
                                    if (defaultVideoStream == null)
                                    {
                                        defaultVideoStream = bestMediaSource != null ? bestMediaSource.VideoStream : GetDefaultVideoStream(video);
                                    }
                                    // Codec names are lowercased, hyphens are removed and spaces
                                    // become underscores, so "VC-1" gives "codec_vc1".
                                    var singleMediaInfoOverlay = defaultVideoStream != null ? System.IO.Path.Combine(customOverlayPath, "codec_" + (defaultVideoStream.Codec ?? "Unknown").ToLower().Replace("-", "").Replace(' ', '_')) : null;

                                    if (singleMediaInfoOverlay != null)
                                        overlays.Add(singleMediaInfoOverlay);
                                }
                                if (o.IncludeTypes.Contains("ExtendedVideoType"))
                                {
                                    if (defaultVideoStream == null)
                                    {
                                        // When no stream was cached yet, this path takes the
                                        // item's default video stream rather than the best
                                        // source's stream.
                                        defaultVideoStream = GetDefaultVideoStream(video);
                                    }

                                    if (defaultVideoStream != null && defaultVideoStream.AsVideoStream().ExtendedVideoType != ExtendedVideoTypes.None)
                                    {
                                        // The checks run from the most specific to the least:
                                        // Dolby Vision, then HDR10+, then plain HDR. Only the
                                        // first match is added.
                                        var singleMediaInfoOverlay = CoverArt.Testers.MediaInfoTester.TestDolbyVision(defaultVideoStream, customOverlayPath);
                                        if (singleMediaInfoOverlay == null)
                                        {
                                            singleMediaInfoOverlay = CoverArt.Testers.MediaInfoTester.TestHdr10Plus(defaultVideoStream, customOverlayPath);
                                        }
                                        if (singleMediaInfoOverlay == null)
                                        {
                                            singleMediaInfoOverlay = CoverArt.Testers.MediaInfoTester.TestHdr(defaultVideoStream, customOverlayPath);
                                        }

                                        if (singleMediaInfoOverlay != null)
                                            overlays.Add(singleMediaInfoOverlay);
                                    }
                                }
                                if (o.IncludeTypes.Contains("Resolution") && origXResolution > 0)
                                {
                                    // Example thresholds: 3840 wide gives UHD, 1920x800 gives
                                    // 1080, 1280x536 gives 720, and 720x576 gives no badge.
                                    var resOverlay = origXResolution >= 2000
                                            ? System.IO.Path.Combine(customOverlayPath, "hdtype_UHD")
                                            : origXResolution >= 1900 || origYResolution >= 1000
                                                ? System.IO.Path.Combine(customOverlayPath, "hdtype_1080")
                                                : origXResolution >= 1200 || origYResolution >= 700 
                                                    ? System.IO.Path.Combine(customOverlayPath, "hdtype_720")
                                                    : null;

                                    if (resOverlay != null)
                                        overlays.Add(resOverlay);
                                }
                                if (o.IncludeTypes.Contains("Audio"))
                                {
                                    if (mediaStreams == null)
                                    {
                                        mediaStreams = bestMediaSource != null ? bestMediaSource.MediaStreams : video?.GetMediaStreams();
                                    }
                                    // The first audio stream in source order is used.
                                    var defaultAudioStream = mediaStreams != null ? mediaStreams.FirstOrDefault(s => s.Type == MediaStreamType.Audio) : null;
                                    // For audio, hyphens become underscores instead of being
                                    // removed, so "DTS-HD MA" gives "codec_dts_hd_ma".
                                    var singleMediaInfoOverlay = defaultAudioStream != null ? System.IO.Path.Combine(customOverlayPath, "codec_" + (defaultAudioStream.Codec ?? "Unknown").ToLower().Replace('-', '_').Replace(' ', '_')) : null;

                                    if (singleMediaInfoOverlay != null)
                                        overlays.Add(singleMediaInfoOverlay);

                                    // The language badge is added even when the codec badge
                                    // resolves to nothing. DrawOverlay later drops names whose
                                    // files do not exist.
                                    if (defaultAudioStream != null)
                                        overlays.Add(System.IO.Path.Combine(customOverlayPath, "audio_lang_" + defaultAudioStream.Language));
                                }
                                if (o.IncludeTypes.Contains("Aspect"))
                                {
                                    if (defaultVideoStream == null)
                                    {
                                        defaultVideoStream = bestMediaSource != null ? bestMediaSource.VideoStream : GetDefaultVideoStream(video);
                                    }
                                    var singleMediaInfoOverlay = defaultVideoStream != null && !string.IsNullOrWhiteSpace(defaultVideoStream.AspectRatio) ? System.IO.Path.Combine(customOverlayPath, "aspect_") : null;

                                    if (singleMediaInfoOverlay != null)
                                    {
                                        // Common ratios map to fixed names: "16:9" gives "185" and
                                        // "4:3" gives "133". Others keep their first four
                                        // characters without dots or colons, so "2.35:1" gives
                                        // "aspect_235".
                                        switch (defaultVideoStream.AspectRatio)
                                        {
                                            case "16:9":
                                                singleMediaInfoOverlay += "185"; break;
                                            case "4:3":
                                                singleMediaInfoOverlay += "133"; break;
                                            default:
                                                singleMediaInfoOverlay += defaultVideoStream.AspectRatio.Substring(0, Math.Min(defaultVideoStream.AspectRatio.Length, 4)).Replace(".", "").Replace(":", ""); break;
                                        }
                                    }

                                    // "aspect_" alone is seven characters, so with no custom
                                    // directory a name with nothing appended is dropped.
                                    if (singleMediaInfoOverlay != null && singleMediaInfoOverlay.Length > 7)
                                        overlays.Add(singleMediaInfoOverlay);
                                }

                                if (overlays.Count > 0)
                                {
                                    DrawOverlay(ref newImage,
                                        o,
                                        overlays,
                                        imgSize);
                                }
                            }

                            break;
                        case "Subtitles":
                            {
                                if (video == null)
                                {
                                    continue;
                                }

                                if (mediaStreams == null)
                                {
                                    // video is known to be non-null here, so the streams can be
                                    // read without a null check.
                                    mediaStreams = bestMediaSource != null ? bestMediaSource.MediaStreams : video.GetMediaStreams();
                                }

                                // An external subtitle with a language wins. Otherwise the first
                                // subtitle with any language is used.
                                var subtitleStream = (mediaStreams != null ? (mediaStreams.FirstOrDefault(s => s.Type == MediaStreamType.Subtitle && !string.IsNullOrWhiteSpace(s.Language) && s.IsExternal) ?? mediaStreams.FirstOrDefault(s => s.Type == MediaStreamType.Subtitle && !string.IsNullOrWhiteSpace(s.Language))) : null);

                                if (subtitleStream != null)
                                {
                                    // The "Internal" setting draws a badge generated from the
                                    // language text instead of loading a file. The generated image
                                    // is disposed once it has been drawn.
                                    if (o.Path == "Internal")
                                    {
                                        using (var image = CreateSubtitle(subtitleStream.Language))
                                        {
                                            DrawOverlay(ref newImage,
                                                o,
                                                new List<string>(),
                                                imgSize, image);
                                        }
                                    }
                                    else
                                    {
                                        DrawOverlay(ref newImage,
                                            o,
                                            new[]
                                            {
                                                System.IO.Path.Combine(customOverlayPath, "subt_" + subtitleStream.Language)
                                            },
                                            imgSize);
                                    }
                                }
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 102x76 subtitle badge. The bundled "subt" picture is the background, and the
        /// language is rendered in the subtitle font, limited to a 32x32 box and centred in the
        /// base less a 10 pixel margin.
        /// </summary>
        private Image CreateSubtitle(string language)
        {
            using (var bgimage = CAHelper.GetNewTransparentImage(102, 76))
            {
                using (var subbase = Decode(Plugin.Instance.GetExtractedResourceFilePath("subt")))
                {
                    using (var sublang = Image.Text(language, "Impact", 32, 32, align: global::NetVips.Enums.Align.Centre, fontfile: CoverArt.Entities.BaseImageSet.GetFontParam(CoverArt.Entities.BaseImageSet.SubtitleFont)).Gravity(global::NetVips.Enums.CompassDirection.Centre, subbase.Width - 10, subbase.Height - 10))
                    {
                        // The text render is a single-band mask. Ifthenelse with blend paints a
                        // fixed four-band colour where it is set and keeps anti-aliased edges, and
                        // the result is marked as sRGB.
                        using (var colored = sublang.Ifthenelse(new int[] { 15, 143, 255, 255 }, 0, blend: true)
                            .Copy(interpretation: global::NetVips.Enums.Interpretation.Srgb))
                        {
                            using (var mask = colored.Cast(global::NetVips.Enums.BandFormat.Uchar))
                            {
                                // The coloured text is composited over the base at the origin and
                                // then inserted into the transparent canvas, which keeps the
                                // canvas's 102x76 size. The caller owns the returned image.
                                return bgimage.Insert(subbase.Composite(mask, global::NetVips.Enums.BlendMode.Over, x: 0, y: 0), 0, 0);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Lays the given pictures left to right on a 650x400 transparent strip, then scales and
        /// places the used part of the strip on work. height starts at 90 and grows to the tallest
        /// picture.
        /// </summary>
        private void DrawOverlay(ref Image work, OverlayDefinition oDef, IEnumerable<string> imagePaths, Size imgSize, Image explicitImage = null)
        {
            var imageLoaded = false;
            var overlayImage = CAHelper.GetNewTransparentImage(650, 400);
            Point origin = new Point(0, 0);
            int height = 90;

            foreach (var imageName in imagePaths)
            {
                // Names holding a path separator are custom files, so they get ".png" appended and
                // are combined with the definition's Path. Bare names are looked up among the
                // plugin's extracted resources.
                var resource = (imageName.Contains("\\") || imageName.Contains("/")) ? System.IO.Path.Combine(oDef.Path, imageName + ".png") : Plugin.Instance.GetExtractedResourceFilePath(imageName);

                if (resource != null)
                {
                    // A missing file is logged and skipped, so one unknown codec or language does
                    // not block the other badges.
                    if (!ServerEntryPoint.Instance.FileSystem.FileExists(resource))
                    {
                        Logger.Warn("CoverArt - Undefined overlay type: " + imageName);
                    }
                    else
                    {
                        try
                        {
                            using (Image pattern = Decode(resource))
                            {
                                // Each insert yields a new strip image, and the old one is
                                // disposed right away. origin.X then moves past the picture just
                                // placed.
                                Image strip = overlayImage.Insert(pattern, x: origin.X, y: origin.Y);
                                overlayImage.Dispose();
                                overlayImage = strip;
                                height = Math.Max(height, pattern.Height);
                                origin.X += pattern.Width;
                                imageLoaded = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorException("Error loading overlay: {0}", ex, imageName);
                        }
                    }
                }
            }

            if (explicitImage != null)
            {
                // The explicit image goes after any loaded pictures, but height and width are then
                // set to its size alone. In the shown subtitle call the list is empty, so the
                // strip is exactly that image.
                Image strip = overlayImage.Insert(explicitImage, x: origin.X, y: origin.Y);
                overlayImage.Dispose();
                overlayImage = strip;
                height = explicitImage.Height;
                origin.X = explicitImage.Width;
                imageLoaded = true;
            }

            if (height > 0 && imageLoaded)
            {
                // Portrait canvases scale by height over 800, and landscape or square ones by
                // width over 634. For a 1000x1500 canvas the ratio is 1.875, so a 300x90 strip is
                // drawn 562x168.
                float overlayRatio = imgSize.Height > imgSize.Width ? imgSize.Height / 800f : imgSize.Width / 634f;
                Size overlayImgSize = new Size { Width = (int)(origin.X * overlayRatio), Height = (int)(height * overlayRatio) };
                // The default spot is the upper left, inset by 5 percent on each axis. Any
                // Position value not listed below keeps it.
                Point overlayDest = new Point((int)(imgSize.Width * 0.05), (int)(imgSize.Height * 0.05));

                switch (oDef.Position)
                {
                    case "Lower Right":
                        // Continuing the example, the lower right corner puts the strip at 388,
                        // 1257, leaving the same 5 percent inset from the far edges.
                        overlayDest.X = imgSize.Width - (overlayImgSize.Width + (int)(imgSize.Width * 0.05));
                        overlayDest.Y = imgSize.Height - (overlayImgSize.Height + (int)(imgSize.Height * 0.05));
                        break;
                    case "Upper Right":
                        overlayDest.X = imgSize.Width - (overlayImgSize.Width + (int)(imgSize.Width * 0.05));
                        overlayDest.Y = (int)(imgSize.Height * 0.05);
                        break;
                    case "Lower Left":
                        overlayDest.X = (int)(imgSize.Width * 0.05);
                        overlayDest.Y = imgSize.Height - (overlayImgSize.Height + (int)(imgSize.Height * 0.05));
                        break;
                }

                Rectangle overlayArea = new Rectangle(overlayDest, overlayImgSize);
                // Only the filled part of the strip is copied, so the unused area of the 650x400
                // canvas is never stretched onto the image.
                Rectangle overlayRect = new Rectangle(0, 0, origin.X, height);

                CAHelper.DrawImage(ref work, overlayImage, overlayArea, overlayRect, Logger);
            }

            // The strip canvas is released in every case, including when nothing was loaded.
            overlayImage.Dispose();
        }

        /// <summary>
        /// Creates a custom collage for a poster
        /// </summary>
        /// <param name="style">The style.</param>
        /// <param name="realImage">The real image.</param>
        /// <param name="rootImages">The root images.</param>
        /// <returns>Image.</returns>
        private Image CreateMultiImage(string style, Image realImage, List<Image> rootImages)
        {
            // With no children the frame is returned untouched and stays owned by the caller.
            int childImageCount = rootImages.Count;
            if (childImageCount < 1)
            {
                return realImage;
            }

            // Diagonal step in pixels, used only by the Stack style.
            int offset = 65;

            // Every child is positioned using the first child's size.
            int singleWidth = rootImages[0].Width;
            int singleHeight = rootImages[0].Height;

            Image returnImage = null;

            switch (style)
            {
                case "Stack":
                    {
                        // Up to four children are stacked diagonally. The last children are drawn
                        // first at the origin, and each next one lands 65 pixels lower right and
                        // on top. Three 300x450 children need a 430x580 canvas.
                        int stackQty = Math.Min(rootImages.Count, 4);
                        returnImage = CAHelper.GetNewTransparentImage(offset * (stackQty - 1) + singleWidth, offset * (stackQty - 1) + singleHeight);

                        int orig = 0;
                        foreach (var ri in rootImages.Reverse<Image>().Take(4))
                        {
                            try
                            {
                                CAHelper.DrawImage(ref returnImage, ri, new Rectangle(orig, orig, singleWidth, singleHeight), Logger);
                                orig += offset;
                            }
                            catch (Exception e) { Logger.ErrorException("Error drawing image", e); }
                        }

                        // Stack and Collage keep only the children, so the frame is disposed and
                        // left out of the result.
                        realImage.Dispose();
                        break;
                    }
                case "Collage":
                    {
                        // Seven fixed slots on a 640x360 canvas, each drawn 300x450. Some start at
                        // negative positions, so parts of those covers fall outside the canvas.
                        Point[] locations = { new Point(-70, -75), new Point(443, -60), new Point(208, -40), new Point(-10, 131), new Point(293, 96), new Point(479, 115), new Point(119, 170) };
                        //randomize order of images
                        rootImages = CoverArt.Entities.CommonHelper.RandomPermutation(rootImages);

                        int collageQty = Math.Min(rootImages.Count, 7);
                        returnImage = CAHelper.GetNewTransparentImage(640, 360);

                        int next = 0;
                        foreach (var ri in rootImages.Take(collageQty))
                        {
                            try
                            {
                                CAHelper.DrawImage(ref returnImage, ri, new Rectangle(locations[next], new Size(300, 450)), Logger);
                                // The slot index only advances after a successful draw, so a
                                // failed child does not leave a gap.
                                next++;
                            }
                            catch (Exception e) { Logger.ErrorException("Error drawing image", e); }
                        }

                        realImage.Dispose();
                        break;
                    }
                case "CaseFan":
                case "Fan":
                    {
                        // Portrait children get a canvas 1.35 times their height. Landscape ones
                        // get 1.2 times their aspect. Three 300x450 children give a 570x607
                        // canvas.
                        float imgRatio = (float)singleWidth / (float)singleHeight;
                        float vSpace = imgRatio > 1 ? imgRatio * 1.2f : 1.35f;
                        returnImage = CAHelper.GetNewTransparentImage((int)(singleWidth * 1.9), (int)((float)singleHeight * vSpace));

                        //draw out-to-in so most important image is drawn on top
                        float[] angles = { -20, 0f, 20 };
                        int[] vTranslations = { (int)((float)singleHeight * 0.1), (int)((float)singleHeight * 0.2), (int)((float)singleHeight * 0.1) };
                        // With three or more children the offsets are 0, 40 and 42 percent of the
                        // width. With fewer, the two covers sit at 30 and 60 percent.
                        int[] hTranslations = childImageCount > 2 ? new int[] { 0, (int)((float)singleWidth * 0.4), (int)((float)singleWidth * 0.42) } : new int[] { (int)((float)singleWidth * 0.3), (int)((float)singleWidth * 0.6) };
                        int currPosition = 0;

                        // Up to three children are drawn from the end of the list, tilted -20, 0
                        // and 20 degrees, with the middle one lowered by 20 percent of the height
                        // and the outer ones by 10.
                        foreach (var ri in rootImages.Reverse<Image>().Take(3))
                        {
                            try
                            {
                                using (Image rotatedImage = CAHelper.RotateImage(ri, angles[currPosition]))
                                {
                                    CAHelper.DrawImage(ref returnImage, rotatedImage, new Rectangle(hTranslations[currPosition], vTranslations[currPosition], ri.Width, ri.Height), Logger);
                                }
                                currPosition++;
                                if (currPosition > 2)
                                {
                                    break;
                                }
                            }
                            catch (Exception e) { Logger.ErrorException("Error drawing image", e); }
                        }

                        if (style == "CaseFan")
                        {
                            int x = realImage.Width;
                            int y = realImage.Height;
                            // CaseFan draws the fan into the frame, from 10 percent across and 30
                            // percent down, and returns the frame. Its own fan canvas is disposed.
                            Rectangle caseRect = new Rectangle((int)(x * 0.1), (int)(y * 0.3), (int)(x * 0.9), (int)(y * 0.7));
                            CAHelper.DrawImage(ref realImage, returnImage, caseRect, Logger);
                            returnImage.Dispose();
                            returnImage = realImage;
                        }
                        else
                        {
                            realImage.Dispose();
                        }

                        break;
                    }
                case "Discs":
                case "SideCaseDiscs":
                case "OpenCaseDiscs":
                case "SapphireDiscs":
                case "FlatCaseDiscs":
                case "ClearCaseDiscs":
                case "DiamondDiscs":
                    //calc vert offset
                    int yOffset = (style == "OpenCaseDiscs") ? 55 : style == "SapphireDiscs" ? 25 : 35;

                    //calc image part
                    int xAdjust = (style == "OpenCaseDiscs") ? 50 : 140;
                    // The canvas is wider than the frame by 50 or 140 pixels, so discs can stick
                    // out on the right.
                    int cdImgWidth = realImage.Width + xAdjust;
                    returnImage = CAHelper.GetNewTransparentImage(cdImgWidth, realImage.Height);

                    if (style == "OpenCaseDiscs")
                    {
                        using (Image casebk = Decode(CoverArt.Plugin.Instance.GetExtractedResourceFilePath("caseback")))
                        {
                            // The case back is fitted within the canvas width and 667 pixels high,
                            // then drawn at 24, 70 behind the discs.
                            using (Image resized = casebk.ThumbnailImage(cdImgWidth, 667))
                            {
                                CAHelper.DrawImage(ref returnImage, resized, 24, 70, Logger);
                            }
                        }
                    }

                    int yIncrement = style == "DiamondDiscs" || style == "SapphireDiscs" ? 145 : 160;
                    // With two or fewer children the column starts half a step lower so it looks
                    // centred. Two "Discs" children sit at 115 and 275.
                    int nextY = (childImageCount > 2) ? yOffset : yOffset + yIncrement / 2;

                    //resize and add to image
                    foreach (var ri in rootImages.Reverse<Image>().Take(3))
                    {
                        try
                        {
                            using (Image shrunk = ri.ThumbnailImage(350, 350))
                            {
                                // Each disc is fitted within 350 pixels and right-aligned to the
                                // canvas.
                                CAHelper.DrawImage(ref returnImage, shrunk, cdImgWidth - shrunk.Width, nextY, Logger);
                            }
                            nextY += yIncrement;
                        }
                        catch (Exception e) { Logger.ErrorException("Error processing child image.", e); }
                    }

                    //and overlay real image
                    CAHelper.DrawImage(ref returnImage, realImage, 0, 0, Logger);
                    realImage.Dispose();
                    break;

                case "CaseCDs":
                case "ClearCaseCDs":
                case "MetroCaseCDs":
                case "SapphireCDs":
                case "SideCaseCDs":
                case "FlatCaseCDs":
                case "DiamondCDs":
                    int width = realImage.Width;
                    int height = realImage.Height;

                    // CDs are drawn straight onto the frame, which becomes the result. For a
                    // 1000x1500 frame with three children the CDs are 250 pixels, 125 apart,
                    // starting at 375, 1125.
                    int cdHeight = height / 6;
                    int vSpacing = cdHeight / 2;
                    // The start point uses the full child count even though at most six CDs are
                    // drawn.
                    int cdFromRight = width - (rootImages.Count * vSpacing) - cdHeight;
                    int cdFromTop = style == "SapphireCDs" ? height - cdHeight - vSpacing / 2 : height - cdHeight - vSpacing;
                    int cnt = 0;

                    foreach (var ri in rootImages.Take(6))
                    {
                        try
                        {
                            // The children only set how many CDs appear. Each slot draws a bundled
                            // blank CD, and the first is a faded one when there are more than six
                            // children.
                            using (Image cd = cnt == 0 && rootImages.Count > 6 ? Decode(Plugin.Instance.GetExtractedResourceFilePath("fadedcd")) : Decode(Plugin.Instance.GetExtractedResourceFilePath("blankcd")))
                            {
                                using (Image shrunk = cd.ThumbnailImage(cdHeight, cdHeight))
                                {
                                    CAHelper.DrawImage(ref realImage, shrunk, cdFromRight, cdFromTop, Logger);
                                }
                                cnt++;
                                cdFromRight += vSpacing;
                            }
                        }

                        catch (Exception e) { Logger.ErrorException("Error drawing image", e); }
                    }

                    returnImage = realImage;
                    break;
            }

            return returnImage;
        }

        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="imageType">Type of the image.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task&lt;List&lt;Image&gt;&gt;.</returns>
        protected async Task<List<Image>> GetImages(IEnumerable<BaseItem> items, ChildImageType imageType, CancellationToken cancellationToken)
        {
            //get first image from children
            List<Image> images = new List<Image>();

            // Each child adds at most one image. Any failure is logged and skipped, so the list
            // may be shorter than the items.
            foreach (var i in items)
            {
                try
                {
                    switch (imageType)
                    {
                        case ChildImageType.EnhancedPrimary:
                            try
                            {
                                // This runs the full enhancement for the child through the plugin
                                // and decodes the file path it returns. For a large folder that
                                // repeats the whole pipeline once per child.
                                string enhancedName = await Plugin.Instance.GetEnhanceImageAsync(i, MediaBrowser.Model.Entities.ImageType.Primary, cancellationToken).ConfigureAwait(false);
                                images.Add(Decode(enhancedName));
                            }
                            catch (Exception e) { Logger.ErrorException("Error adding enhanced image", e); }

                            break;
                        case ChildImageType.Disc:
                            
                            ItemImageInfo discImage = i.GetImageInfo(MediaBrowser.Model.Entities.ImageType.Disc, 0);
                            // Only a local disc picture is used, fitted within 320 pixels.
                            // Otherwise a bundled faded CD stands in for it.
                            if (discImage != null && discImage.IsLocalFile)
                            {
                                try
                                {
                                    using (Image originalDiscImage = Decode(discImage.Path))
                                    {
                                        images.Add(originalDiscImage.ThumbnailImage(320, 320));
                                    }
                                }
                                catch (Exception e) { Logger.ErrorException("Error getting fadedcd", e); }
                            }
                            else
                            {
                                try { images.Add(Decode(Plugin.Instance.GetExtractedResourceFilePath("fadedcd"))); }
                                catch (Exception e) { Logger.ErrorException("Error getting fadedcd", e); }
                            }

                            break;
                        default:
                            // An unsupported type is caught by the outer handler below, so each
                            // item gets a log entry and the result is empty rather than the call
                            // failing.
                            throw new ArgumentOutOfRangeException("imageType");
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorException("Invalid image: " + i?.ToString(), e);
                }               
            }

            return images;
        }

        /// <summary>
        /// Gets the type of the frame.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="profile">The profile.</param>
        /// <returns>System.String.</returns>
        protected string GetFrameType(BaseItem item, CoverArt.Entities.ProfileDefinition profile)
        {
            // A null profile counts as having both options switched off.
            bool coverByDefinition = profile != null && profile.CoverByDefinition;
            bool useContainer = profile != null && profile.UseContainerType;

            var mediaTypeDisplay = Plugin.GetDisplayMediaType(item);

            // Main video types get specific processing
            if (item as MediaBrowser.Controller.Entities.Video == null)
            {
                if (item == null)
                {
                    return "default";
                }

                if (string.Equals(item.MediaType, "Game", StringComparison.OrdinalIgnoreCase))
                {
                    return GetGameFrame(mediaTypeDisplay ?? "-");
                }

                if (mediaTypeDisplay == null) return "default";
                if (mediaTypeDisplay.Equals("blu-ray", StringComparison.OrdinalIgnoreCase)) return "BD";
                if (mediaTypeDisplay.Equals("dvd", StringComparison.OrdinalIgnoreCase)) return "DVD";
                if (mediaTypeDisplay.Equals("uhd", StringComparison.OrdinalIgnoreCase)) return "UHD";

                return "default";
            }

            var video = item as MediaBrowser.Controller.Entities.Video;

            if (mediaTypeDisplay != null)
            {
                // The definition option turns disc types into definition names, so Blu-ray gives
                // "HD" and DVD gives "SD". UHD stays "UHD" either way.
                if (mediaTypeDisplay.Equals("blu-ray", StringComparison.OrdinalIgnoreCase)) return coverByDefinition ? "HD" : "BD";
                if (mediaTypeDisplay.Equals("dvd", StringComparison.OrdinalIgnoreCase)) return coverByDefinition ? "SD" : "DVD";
                if (mediaTypeDisplay.Equals("uhd", StringComparison.OrdinalIgnoreCase)) return "UHD";
                if (mediaTypeDisplay.Equals("hd-dvd", StringComparison.OrdinalIgnoreCase)) return coverByDefinition ? "HD" : "HDDVD";

                // Any other display type except "video" or "movie" is returned as it is and used
                // directly as the frame name.
                if (!string.IsNullOrEmpty(mediaTypeDisplay) && !mediaTypeDisplay.Equals("video", StringComparison.OrdinalIgnoreCase) && !mediaTypeDisplay.Equals("movie", StringComparison.OrdinalIgnoreCase))
                {
                    return mediaTypeDisplay;
                }
            }

            //check container

            if (string.Equals(video.Container, MediaContainer.Bluray.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return coverByDefinition ? "HD" : "BD";
            }

            if (string.Equals(video.Container, MediaContainer.Dvd.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return coverByDefinition ? "SD" : "DVD";
            }

            // Per-file checks run only when the container is not an ISO image and the profile does
            // not ask to go by container type.
            if (!string.Equals(video.Container, MediaContainer.DvdIso.ToString(), StringComparison.OrdinalIgnoreCase) && 
                !string.Equals(video.Container, MediaContainer.BlurayIso.ToString(), StringComparison.OrdinalIgnoreCase) &&
                !useContainer)
            {
                //for files go by resolution and codec
                var defaultMediaSource = GetBestMediaSource(video);
                var defaultVideoStream = defaultMediaSource != null ? defaultMediaSource.VideoStream : GetDefaultVideoStream(video);

                if (coverByDefinition)
                {
                    var width = defaultVideoStream != null ? defaultVideoStream.Width : video.Width;
                    var height = defaultVideoStream != null ? defaultVideoStream.Height : video.Height;

                    if (width > 0)
                    {
                        // For example, 3840x2160 gives UHD, 1280x720 gives HD, and 720x576 gives
                        // SD. A width of zero or less falls through to the codec check.
                        if (width > 2000 || height > 1100) return "UHD";
                        if (width >= 1000 || height > 700) return "HD";

                        return "SD";
                    }
                }

                if (defaultVideoStream == null)
                {
                    return "default";
                }

                // CodecTag is preferred over Codec. Only the first four characters are compared,
                // lowercased, so "mpeg2video" matches "mpeg".
                var codec = defaultVideoStream.CodecTag ?? defaultVideoStream.Codec ?? "Unknown";

                Logger.Debug("Codec for {0} is {1}", video.Name, codec);

                // The three-letter cases only match codec strings exactly three characters long,
                // since longer ones are cut to four.
                switch (codec.Substring(0, Math.Min(4, codec.Length)).ToLower())
                {
                    case "xvid": return "XVID";
                    case "h264": case "avc1": case "avc": return "H264";
                    
                    case "h265": case "hevc": return "HEVC";

                    case "divx": return "DIVX";

                    case "mpeg": case "mpg2": case "mpg": return "MPEG"; 

                    case "vc-1": case "vc1": return "BD";
                }

                // An unknown codec falls through to the ISO checks and the file extension rule
                // below.
                Logger.Info("CoverArt could not determine codec - " + codec);
            }

            if (string.Equals(video.Container, MediaContainer.BlurayIso.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return "BD";
            }

            if (string.Equals(video.Container, MediaContainer.DvdIso.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return "DVD";
            }

            // With no path, or a path without an extension, the result is "default", which is
            // returned lowercase. Any other extension is uppercased, so "film.mkv" gives "MKV".
            var ext = Path.GetExtension(video.Path ?? "dummy.default");

            // Substring drops the leading dot from the extension.
            var containerType = string.IsNullOrEmpty(ext) ? "default" : ext.Substring(1);

            if (!string.Equals(containerType, "default"))
                return containerType.ToUpper();

            return containerType;
        }

        /// <summary>
        /// Picks the source whose video stream is widest. On a tie the first one found is kept. The
        /// result is null when no source has a video stream with a positive width.
        /// </summary>
        protected MediaSourceInfo GetBestMediaSource(Video video)
        {
            var maxWidth = 0;
            MediaSourceInfo bestMediaSource = null;
            var mediaSources = video.GetMediaSources(true);
            if (mediaSources != null && mediaSources.Count > 0)
            {
                foreach (var mSource in mediaSources)
                {
                    foreach (var mStream in mSource.MediaStreams)
                    {
                        if (mStream.Type == MediaStreamType.Video 
                            && mStream.Width != null && mStream.Width > maxWidth)
                        {
                            maxWidth = (int)mStream.Width;
                            bestMediaSource = mSource;
                        }
                    }
                }
            }

            return bestMediaSource;
        }

        protected string GetGameFrame(string displayMediaType)
        {
            // For example, "SnesGame" gives "SNES", and "-" or any unlisted type gives "Game".
            return GameTypes.GetValueOrDefault(displayMediaType, "Game");
        }

        private static string[] TransparentImageTypes = { ".png", ".gif", ".webp" };

        /// <summary>
        /// Class DummyMovie
        /// </summary>
        private class DummyMovie : Movie
        {
            public List<MediaStream> CAMediaStreams { get; set; }
        }
    }
}
