// Stand-in for the host's SDK: the library items the plug-in reads, computed from what they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Entities;
using MediaBrowser.Model.Querying;

namespace MediaBrowser.Controller.Entities
{
    public class ItemImageInfo
    {
        public string Path { get; set; }
        public bool IsLocalFile { get; set; }
    }

    public class BaseItem
    {
        private readonly Dictionary<ImageType, string> _images = new Dictionary<ImageType, string>();

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Path { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public virtual string MediaType { get; set; }
        public int? ProductionYear { get; set; }
        public string DisplayMediaType { get; set; }
        public string[] Tags { get; set; } = new string[0];

        public string PrimaryImagePath => GetImagePath(ImageType.Primary);

        public bool ContainsTag(string name)
        {
            return Tags.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        public void SetImagePath(ImageType type, string path)
        {
            _images[type] = path;
        }

        public string GetImagePath(ImageType type)
        {
            return _images.TryGetValue(type, out var path) ? path : null;
        }

        public ItemImageInfo GetImageInfo(ImageType type, int imageIndex)
        {
            var path = GetImagePath(type);
            return path == null ? null : new ItemImageInfo { Path = path, IsLocalFile = !path.Contains("://") };
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class InternalItemsQuery
    {
        public ImageType[] ImageTypes { get; set; }
        public (string, SortOrder)[] OrderBy { get; set; }
        public int? Limit { get; set; }
        public string[] ExcludeItemTypes { get; set; }
    }

    public class Folder : BaseItem
    {
        public List<BaseItem> Children { get; } = new List<BaseItem>();

        private IEnumerable<BaseItem> Query(InternalItemsQuery query)
        {
            IEnumerable<BaseItem> items = Children
                .Where(i => query.ImageTypes == null || query.ImageTypes.All(t => !string.IsNullOrEmpty(i.GetImagePath(t))))
                .Where(i => query.ExcludeItemTypes == null || !query.ExcludeItemTypes.Contains(i.GetType().Name));
            foreach (var (sortBy, order) in query.OrderBy ?? new (string, SortOrder)[0])
            {
                // Only ProductionYear is sorted in this stub, and any other key leaves the
                // children in insertion order, unlike the host, which sorts by every key it is
                // given.
                if (sortBy == ItemSortBy.ProductionYear)
                {
                    items = order == SortOrder.Ascending ? items.OrderBy(i => i.ProductionYear) : items.OrderByDescending(i => i.ProductionYear);
                }
            }
            return items;
        }

        public BaseItem[] GetItemList(InternalItemsQuery query)
        {
            var items = Query(query);
            return (query.Limit.HasValue ? items.Take(query.Limit.Value) : items).ToArray();
        }

        public QueryResult<BaseItem> GetItems(InternalItemsQuery query)
        {
            return new QueryResult<BaseItem> { Items = GetItemList(query), TotalRecordCount = Query(query).Count() };
        }
    }

    public class Video : BaseItem
    {
        public override string MediaType { get; set; } = "Video";
        public string Container { get; set; }
        public Video3DFormat? Video3DFormat { get; set; }
        public bool Is3D => Video3DFormat.HasValue;
        public List<MediaStream> MediaStreams { get; set; } = new List<MediaStream>();
        /// <summary>Other versions of the same video; each is a media source of its own.</summary>
        public List<Video> AlternateVersions { get; } = new List<Video>();

        public List<MediaStream> GetMediaStreams()
        {
            return MediaStreams;
        }

        public MediaStream GetDefaultVideoStream()
        {
            return MediaStreams.FirstOrDefault(s => s.Type == MediaStreamType.Video);
        }

        /// <summary>
        /// enablePathSubstitution is ignored in this stub, unlike the host, which applies its
        /// configured path substitutions when the flag is true.
        /// </summary>
        public List<MediaSourceInfo> GetMediaSources(bool enablePathSubstitution)
        {
            return new[] { this }.Concat(AlternateVersions).Select(v => new MediaSourceInfo { MediaStreams = v.MediaStreams }).ToList();
        }

        public List<MediaSourceInfo> GetMediaSources(bool enablePathSubstitution, bool fillChapters)
        {
            return GetMediaSources(enablePathSubstitution);
        }
    }

    public class Trailer : Video { }
    public class BoxSet : Folder { }
    public class Person : BaseItem { }
    public class Genre : BaseItem { }
    public class GameGenre : BaseItem { }
    public class Studio : BaseItem { }
    public class UserView : Folder { }
    public interface ICollectionFolder { }
    public class CollectionFolder : Folder, ICollectionFolder { }

    public class Game : BaseItem
    {
        public override string MediaType { get; set; } = "Game";
    }
}

namespace MediaBrowser.Controller.Entities.Movies
{
    public class Movie : Video { }
}

namespace MediaBrowser.Controller.Entities.TV
{
    public class Series : Folder { }
    public class Season : Folder
    {
        public int? IndexNumber { get; set; }
    }
    public class Episode : Video { }
}

namespace MediaBrowser.Controller.Entities.Audio
{
    public class Audio : BaseItem
    {
        public override string MediaType { get; set; } = "Audio";
    }
    public class MusicAlbum : Folder { }
    public class MusicArtist : Folder { }
}

namespace MediaBrowser.Controller.Playlists
{
    public class Playlist : Entities.Folder { }
}
