// Stand-in for the host's SDK: the model types the plug-in reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MediaBrowser.Model.Entities;

namespace MediaBrowser.Model.Entities
{
    /// <summary>Primary comes first, so it is the default value.</summary>
    public enum ImageType { Primary, Thumb, Banner, Disc }

    /// <summary>
    /// This stub has three stream types; the host's enum has more, such as EmbeddedImage.
    /// </summary>
    public enum MediaStreamType { Audio, Video, Subtitle }

    public enum Video3DFormat { HalfSideBySide, FullSideBySide, FullTopAndBottom, HalfTopAndBottom, MVC }

    public enum ExtendedVideoTypes { None, Hdr10, Hdr10Plus, HyperLogGamma, DolbyVision }

    public enum MediaContainer { Bluray, Dvd, DvdIso, BlurayIso }

    public enum SortOrder { Ascending, Descending }

    public class MediaStream
    {
        public MediaStreamType Type { get; set; }
        public string Codec { get; set; }
        public string CodecTag { get; set; }
        public string Language { get; set; }
        public string AspectRatio { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Channels { get; set; }
        public bool IsExternal { get; set; }
        public ExtendedVideoTypes ExtendedVideoType { get; set; }

        public MediaStream AsVideoStream()
        {
            return Type == MediaStreamType.Video ? this : null;
        }
    }
}

namespace MediaBrowser.Model.Dto
{
    public class MediaSourceInfo
    {
        public List<MediaStream> MediaStreams { get; set; } = new List<MediaStream>();
        public MediaStream VideoStream => MediaStreams.FirstOrDefault(s => s.Type == MediaStreamType.Video);
    }
}

namespace MediaBrowser.Model.Querying
{
    public static class ItemSortBy
    {
        public const string ProductionYear = "ProductionYear";
    }

    public class QueryResult<T>
    {
        public T[] Items { get; set; }
        public int TotalRecordCount { get; set; }
    }
}

namespace MediaBrowser.Model.Drawing
{
    public enum ImageOrientation { TopLeft }
}

namespace MediaBrowser.Model.IO
{
    public enum FileShareMode { Read }
}

namespace MediaBrowser.Common.Extensions
{
    public static class BaseExtensions
    {
        /// <summary>The MD5 of the text's UTF-8 bytes, as a Guid.</summary>
        public static Guid GetMD5(this string str)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(str)));
            }
        }
    }
}

namespace Emby.Media.Common.Extensions
{
    /// <summary>The plug-in names this namespace and calls nothing from it.</summary>
    public static class StringExtensions { }
}
