/*
 * Holds one configuration profile: which image set and rotation each item type gets, how media
 * types are renamed, which overlays go in which corner, and flags for covers, banners, backdrops
 * and box sets. Image set instances are built lazily on the first GetImageSet call and then shared
 * by Ignore, GetAffectedImageSets and the cache key. GetConfigurationCacheKey folds the settings
 * that can change an item's output into one string and hashes it, so changing any included setting
 * gives a different key. The dictionaries use SerializableDictionary so they can be written to XML
 * and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MediaBrowser.Common.Extensions;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Logging;
using CoverArt.Extensions;

namespace CoverArt.Entities
{
    public class ProfileDefinition
    {
        /// <summary>
        /// Read from ServerEntryPoint.Instance on every use, so that instance must be set before
        /// IsTranslated logs.
        /// </summary>
        private ILogger Logger { get { return ServerEntryPoint.Instance.Logger; } }

        /// <summary>
        /// Directory is also the profile's display text through ToString.
        /// </summary>
        private String _directory = "default";

        /// <summary>
        /// Default map from item type to image set; Ignore compares the built set's Name with
        /// "Ignore", which is the set name given here for thumbs, folders, persons and collections.
        /// </summary>
        private SerializableDictionary<String, ImageSetDef> _imageSets =
            new SerializableDictionary<String, ImageSetDef>
                {
                    {CAItemType.Movie, new ImageSetDef {ImageSetName = "MetroCase", Rotation = 0}},
                    {CAItemType.Series, new ImageSetDef {ImageSetName = "MetroCase", Rotation = 0}},
                    {CAItemType.Season, new ImageSetDef {ImageSetName = "MetroCase", Rotation = 0}},
                    {CAItemType.Episode, new ImageSetDef {ImageSetName = "TV", Rotation = 0}},
                    {CAItemType.Trailer, new ImageSetDef {ImageSetName = "MetroCase", Rotation = 0}},
                    {CAItemType.Thumb, new ImageSetDef {ImageSetName = "Ignore", Rotation = 0}},
                    {CAItemType.Folder, new ImageSetDef {ImageSetName = "Ignore", Rotation = 0}},
                    {CAItemType.Person, new ImageSetDef {ImageSetName = "Ignore", Rotation = 0}},
                    {CAItemType.Album, new ImageSetDef {ImageSetName = "CD", Rotation = 0}},
                    {CAItemType.Boxset, new ImageSetDef {ImageSetName = "MetroCaseCDs", Rotation = 0}},
                    {CAItemType.Collection, new ImageSetDef {ImageSetName = "Ignore", Rotation = 0}},
                    {CAItemType.Game, new ImageSetDef {ImageSetName = "ClearCase", Rotation = 0}}
                };
        private bool _oldestCoverFirst = true;
        /// <summary>
        /// Evaluated at construction, so Plugin.Instance must already exist when a profile is
        /// created.
        /// </summary>
        private String _customOverlayPath = Path.Combine(Plugin.Instance.DataFolderPath, "Custom-Overlays");

        /// <summary>
        /// Items carrying this tag are ignored whatever their path, and the tag also goes into the
        /// cache key.
        /// </summary>
        public const String IgnoreTag = "ca-ignore";

        /// <summary>
        /// Media type renames read by Translate and IsTranslated; for example "HD" becomes "BD".
        /// </summary>
        private SerializableDictionary<String, String> _typeMap = new SerializableDictionary<String, String> { { "BoxSet", "BoxSet" }, { "HD", "BD" }, { "SD", "DVD" } };
        private SerializableDictionary<string, DateTime> _lastConfigChanges = new SerializableDictionary<string, DateTime>();

        private SerializableDictionary<string, OverlayDefinition> _overlays = new SerializableDictionary<string, OverlayDefinition>
        {
            {"3d", new OverlayDefinition
                {
                    Path = "None",
                    Position = "Lower Right"
                }},
            {"Mediainfo", new OverlayDefinition
                {
                    Path = "None",
                    Position = "Upper Right",
                    IncludeTypes = new List<String> { "Audio", "Video", "ExtendedVideoType", "Aspect", "Resolution" }
                }},
            {"Subtitles", new OverlayDefinition
                {
                    Path = "None",
                    Position = "Lower Left"
                }},
            {"Specials", new OverlayDefinition
                {
                    Path = "None",
                    Position = "Upper Left"
                }}
        };

        /// <summary>
        /// Sets the flag defaults that have no backing field: covers by definition and banner
        /// enhancement on, art aspect and backdrops off; UseContainerType stays false.
        /// </summary>
        public ProfileDefinition()
        {
            UseArtAspect = false;
            CreateBackdrops = false;
            // default values chosen for new instances
            CoverByDefinition = true;
            EnhanceBanners = true;
        }

        public SerializableDictionary<String, ImageSetDef> ImageSets
        {
            get { return _imageSets; }
            set { _imageSets = value; }
        }

        public SerializableDictionary<String, OverlayDefinition> Overlays
        {
            get { return _overlays; }
            set { _overlays = value; }
        }

        public String CustomOverlayPath
        {
            get { return _customOverlayPath; }
            set { _customOverlayPath = value; }
        }

        public String Directory
        {
            get { return _directory; }
            set { _directory = value; }
        }

        public bool CoverByDefinition { get; set; }

        public bool UseContainerType { get; set; }

        public bool CreateBackdrops { get; set; }

        public bool EnhanceBanners { get; set; }

        public bool OldestCoverFirst { get => _oldestCoverFirst; set => _oldestCoverFirst = value; }

        public bool UseArtAspect { get; set; }

        public SerializableDictionary<String, String> TypeMap { get => _typeMap; set => _typeMap = value; }

        public override String ToString()
        {
            return _directory;
        }

        /// <summary>
        /// Checks in order: the ignore tag wins even when the item has no path; otherwise an item
        /// with no path is never ignored; otherwise it is ignored if the plugin config ignores its
        /// path or the image set for itemType is named "Ignore".
        /// </summary>
        public bool Ignore(BaseItem item, String itemType)
        {
            if (item.ContainsTag(IgnoreTag)) { return true; }

            if (item.Path == null) { return false; }
            return Plugin.Config.Ignore(item.Path) || GetImageSet(itemType).Name == "Ignore";
        }

        // build out our imageset structure with ImageSets instances
        private readonly object syncLock = new object();
        /// <summary>
        /// Set once CreateImageSets has run; read and written under syncLock.
        /// </summary>
        private bool _imageSetsCreated;

        /// <summary>
        /// Builds one ImageSet for every definition from its name and rotation; only GetImageSet
        /// calls this, and it does so under syncLock.
        /// </summary>
        private void CreateImageSets()
        {
            foreach (var imageSetDef in ImageSets.Values)
            {
                imageSetDef.ImageSet = ServerEntryPoint.Instance.CoverArtImageProcessor.CreateImageSet(imageSetDef.ImageSetName, imageSetDef.Rotation);
            }
            _imageSetsCreated = true;
        }

        /// <summary>
        /// Reports whether type has its own TypeMap entry; unlike Translate it takes no account of
        /// "All Other" or "default".
        /// </summary>
        public bool IsTranslated(String type)
        {
            bool translated = TypeMap.ContainsKey(type);
            if (translated)
            {
                Logger.Debug("{0} is translated to {1}", type, TypeMap[type]);
            }
            return translated;
        }

        /// <summary>
        /// Maps a media type through TypeMap: "HD" gives "BD"; a value of "default" is replaced
        /// once by the "default" entry when one exists; an unmapped type falls back to the "All
        /// Other" entry, and with neither, as for "3D" under the default map, the type comes back
        /// unchanged.
        /// </summary>
        public String Translate(String type)
        {
            // special case - never cover banners
            if (type == "Banner") { return type; }

            string ret;
            TypeMap.TryGetValue(type, out ret);
            if (ret == "default" && TypeMap.ContainsKey("default"))
            {
                ret = TypeMap["default"];
            }
            if (ret == null)
            {
                TypeMap.TryGetValue("All Other", out ret);
            }
            return ret ?? type;
        }

        /// <summary>
        /// The lock only guards the one-time build; the lookups after it run without the lock.
        /// </summary>
        public BaseImageSet GetImageSet(String itemType)
        {
            lock (syncLock)
            {
                if (!_imageSetsCreated)
                {
                    CreateImageSets();
                }
            }

            ImageSetDef imageSetDef;
            BaseImageSet imageSet;
            // An unknown item type falls back to the Season set for "Specials" and to the Movie
            // set otherwise; if that fallback key is absent the dictionary indexer throws, and if
            // its set was never built the processor's parameterless CreateImageSet result is
            // returned.
            if (!ImageSets.TryGetValue(itemType, out imageSetDef))
            {
                // "Specials" will default to the Season imageset, everything else to a Movie imageset
                imageSet = ImageSets[itemType == "Specials" ? CAItemType.Season : CAItemType.Movie].ImageSet;
                if (imageSet == null)
                {
                    return ServerEntryPoint.Instance.CoverArtImageProcessor.CreateImageSet();
                }
            }
            else
            {
                imageSet = imageSetDef.ImageSet;
            }
            return imageSet;
        }

        // create a unique string to represent a wide range of settings to hash
        public string GetConfigurationCacheKey(BaseItem item, ImageType imageType)
        {
            // Either cast may be null; each adds its own part to the key only when it applies.
            BoxSet boxset = item as BoxSet;
            Video video = item as Video;

            // get flags for video
            string videoCodec = "";
            string audioString = "";
            string subtitleString = "";

            // invalidate any overlays for bluray, DVD or TV
            string displayMediaType = Plugin.GetDisplayMediaType(item) ?? "";
            // Movie and video media types count as no type, so they share a key with items that
            // have none.
            if (displayMediaType.Equals("movie", StringComparison.OrdinalIgnoreCase) || displayMediaType.Equals("video", StringComparison.OrdinalIgnoreCase))
            {
                displayMediaType = "";
            }

            var useContainerType = UseContainerType ? "usecontainer" : "";

            // For videos the key takes the first video stream's codec plus the item width, the
            // first audio stream's codec plus its channel count, and all subtitle languages
            // joined; for example "h264" with 1920, "ac3" with 6, and "eng" and "fre" give
            // "h2641920", "ac36" and "engfre".
            if (video != null)
            {
                List<MediaStream> streams = video.GetMediaStreams();
                MediaStream streamVideo = streams.FirstOrDefault(s => s.Type == MediaStreamType.Video);

                if (streamVideo != null)
                {
                    videoCodec = streamVideo.Codec;
                }

                videoCodec += item.Width;

                MediaStream streamAudio = streams.FirstOrDefault(s => s.Type == MediaStreamType.Audio);
                if (streamAudio != null)
                {
                    audioString = streamAudio.Codec + streamAudio.Channels;

                }
                List<MediaStream> subtitles = (from s in streams where s.Type == MediaStreamType.Subtitle select s).ToList();
                if (subtitles.Any())
                {
                    subtitleString = String.Join("", subtitles.Select(s => s.Language));
                }
            }

            // Parts are mostly concatenated without separators, and only the hash is returned. The
            // primary-image, banner and box set parts are added only in those cases; the box set
            // part adds OldestCoverFirst and the child count, queried with Limit 0.
            string configString = displayMediaType +
                                  item.GetType().Name +
                                  Plugin.LogicVersion(item) +
                                  UseArtAspect +
                                  useContainerType +
                                  GetAffectedImageSets(item, imageType) +
                                  videoCodec + audioString + subtitleString +
                                  (imageType == ImageType.Primary ? CoverByDefinition.ToString() : "") +
                                  String.Join("|", TypeMap.Select(m => m.Key + m.Value)) +
                                  (boxset != null ? OldestCoverFirst.ToString() + boxset.GetItems(new InternalItemsQuery {Limit = 0}).TotalRecordCount : "") +
                                  (imageType == ImageType.Banner ? EnhanceBanners.ToString() : "") +
                                  String.Join("|", Overlays.Values.Select(o => o.Path + o.Position + String.Join(",", o.IncludeTypes))) +
                                  (Overlays.Any() ? CustomOverlayPath + Plugin.OverlayChangeRev : "") + (item == null ? ServerEntryPoint.Instance.Registered.ToString() ?? "" : item.ContainsTag(ProfileDefinition.IgnoreTag) ? "true" : "")
                                  ;
            // Only the MD5 digest of the string is returned, as text.
            return configString.GetMD5().ToString();
        }

        /// <summary>
        /// Returns the name of the image set that applies to the item followed by its rotation; a
        /// null item gives an empty string.
        /// </summary>
        protected String GetAffectedImageSets(BaseItem item, ImageType imageType)
        {
            if (item == null) { return ""; }
            BaseImageSet imageSet;
            // Branches are tested in order and the first match wins: a thumb image uses the Thumb
            // set whatever the item, and specific types are checked before the general Video and
            // Folder cases.
            if (imageType == ImageType.Thumb)
            {
                imageSet = GetImageSet("Thumb");
            }
            else if (item is ICollectionFolder || item is UserView)
            {
                imageSet = GetImageSet("Collection");
            }
            else if (item is MediaBrowser.Controller.Entities.Movies.Movie)
            {
                imageSet = GetImageSet("Movie");
            }
            else if (item is MediaBrowser.Controller.Entities.TV.Series)
            {
                imageSet = GetImageSet("Series");
            }
            else if (item is MediaBrowser.Controller.Entities.TV.Season)
            {
                imageSet = GetImageSet("Season");
            }
            else if (item is MediaBrowser.Controller.Entities.Audio.MusicArtist)
            {
                imageSet = GetImageSet("Person");
            }
            else if (item is MediaBrowser.Controller.Entities.Audio.MusicAlbum || item is MediaBrowser.Controller.Entities.Audio.Audio)
            {
                imageSet = GetImageSet("Album");
            }
            else if (item is BoxSet)
            {
                imageSet = GetImageSet("BoxSet");
            }
            else if (item is Trailer)
            {
                imageSet = GetImageSet("Trailer");
            }
            else if (item is MediaBrowser.Controller.Entities.TV.Episode)
            {
                imageSet = GetImageSet("Episode");
            }
            else if (item is Game)
            {
                imageSet = GetImageSet("Game");
            }
            else if (item is Video)
            {
                imageSet = GetImageSet("Movie");
            }
            else if (item is Folder || item is Genre || item is GameGenre || item is Studio)
            {
                imageSet = GetImageSet("Folder");
            }
            else
            {
                // Anything else is looked up by display media type or class name, which
                // GetImageSet sends to the Movie set when there is no entry for it.
                imageSet = GetImageSet(Plugin.GetDisplayMediaType(item) ?? item.GetType().Name);
            }
            return imageSet.Name + imageSet.Rotation;
        }
    }
}
