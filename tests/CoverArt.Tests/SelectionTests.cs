/*
 * Checks which enhancer adapter the host's image processor gives an item's image to, and how that
 * adapter's configuration cache key reacts to changes. Claimants are found by scanning
 * ImageEnhancers for every adapter whose Supports returns true, and GetSupportedEnhancer must
 * return that same one. The cache-key tests read a key, change one profile setting or one item
 * field, and read the key again. Change replaces the "default" profile in the static
 * Plugin.Config, so the next Key call sees the new settings.
 */
using System.Collections.Generic;
using System.Linq;
using CoverArt;
using CoverArt.Entities;
using MediaBrowser.Controller.Entities;
using MediaBrowser.Controller.Entities.Movies;
using MediaBrowser.Model.Entities;
using Xunit;

namespace CoverArtTests
{
    /// <summary>Jobs 3 and 4: which adapter takes an item's image, and its cache key.</summary>
    public class SelectionTests
    {
        /// <summary>
        /// A new test instance, and so a new host, is created for every case.
        /// </summary>
        private readonly ExampleHost _host = TestHost.Start("NetVips");

        /// <summary>
        /// Several item kinds share an adapter: UserView uses the collection adapter, Genre,
        /// GameGenre and Studio the folder adapter, and Audio the album adapter. Thumb and Banner
        /// images go to their own adapters whatever the item kind. Person and MusicArtist primary
        /// images, and Disc images, have no claimant.
        /// </summary>
        [Theory]
        [InlineData("Movie", ImageType.Primary, "CoverArtMovieEnhancer")]
        [InlineData("Video", ImageType.Primary, "CoverArtVideoEnhancer")]
        [InlineData("Trailer", ImageType.Primary, "CoverArtTrailerEnhancer")]
        [InlineData("Episode", ImageType.Primary, "CoverArtEpisodeEnhancer")]
        [InlineData("Series", ImageType.Primary, "CoverArtSeriesEnhancer")]
        [InlineData("Season", ImageType.Primary, "CoverArtSeasonEnhancer")]
        [InlineData("BoxSet", ImageType.Primary, "CoverArtBoxsetEnhancer")]
        [InlineData("CollectionFolder", ImageType.Primary, "CoverArtCollectionEnhancer")]
        [InlineData("UserView", ImageType.Primary, "CoverArtCollectionEnhancer")]
        [InlineData("Folder", ImageType.Primary, "CoverArtFolderEnhancer")]
        [InlineData("Genre", ImageType.Primary, "CoverArtFolderEnhancer")]
        [InlineData("GameGenre", ImageType.Primary, "CoverArtFolderEnhancer")]
        [InlineData("Studio", ImageType.Primary, "CoverArtFolderEnhancer")]
        [InlineData("Game", ImageType.Primary, "CoverArtGameEnhancer")]
        [InlineData("MusicAlbum", ImageType.Primary, "CoverArtAlbumEnhancer")]
        [InlineData("Audio", ImageType.Primary, "CoverArtAlbumEnhancer")]
        [InlineData("Movie", ImageType.Thumb, "CoverArtThumbEnhancer")]
        [InlineData("Series", ImageType.Thumb, "CoverArtThumbEnhancer")]
        [InlineData("Person", ImageType.Thumb, "CoverArtThumbEnhancer")]
        [InlineData("Movie", ImageType.Banner, "CoverArtBannerEnhancer")]
        [InlineData("MusicArtist", ImageType.Banner, "CoverArtBannerEnhancer")]
        [InlineData("Person", ImageType.Primary, null)]
        [InlineData("MusicArtist", ImageType.Primary, null)]
        [InlineData("Movie", ImageType.Disc, null)]
        public void ExactlyOneAdapterClaimsEachItemImage(string itemType, ImageType imageType, string adapter)
        {
            var item = ExampleHost.CreateItem(itemType);
            // The image is set only for the type under test, so the item actually has that image.
            item.SetImagePath(imageType, TestHost.Image(400, 600, 200, 30, 30));

            // Every claimant is collected, not just the first, so two adapters whose Supports
            // overlap would fail the test.
            var claiming = _host.ImageProcessor.ImageEnhancers.Where(e => e.Supports(item, imageType)).Select(e => e.GetType().Name).ToList();

            Assert.Equal(adapter == null ? new List<string>() : new List<string> { adapter }, claiming);
            Assert.Equal(adapter, _host.ImageProcessor.GetSupportedEnhancer(item, imageType)?.GetType().Name);
        }

        [Theory]
        [InlineData("Movie", ImageType.Primary)]
        [InlineData("Movie", ImageType.Banner)]
        [InlineData("Series", ImageType.Thumb)]
        [InlineData("Folder", ImageType.Primary)]
        public void NoAdapterClaimsAnIgnoredItem(string itemType, ImageType imageType)
        {
            var item = ExampleHost.CreateItem(itemType);
            item.SetImagePath(imageType, TestHost.Image(400, 600, 200, 30, 30));
            // The ignore tag alone must turn away every adapter, including the thumb and banner
            // ones.
            item.Tags = new[] { ProfileDefinition.IgnoreTag };

            Assert.DoesNotContain(_host.ImageProcessor.ImageEnhancers, e => e.Supports(item, imageType));
        }

        [Theory]
        [InlineData(ImageType.Primary)]
        [InlineData(ImageType.Thumb)]
        public void NoAdapterClaimsAnImageTheItemLacks(ImageType imageType)
        {
            // A new Movie has no image of any type, so no adapter may claim it.
            Assert.DoesNotContain(_host.ImageProcessor.ImageEnhancers, e => e.Supports(new Movie(), imageType));
        }

        [Fact]
        public void BannersAreLeftAloneWhenTheProfileDoesNotEnhanceThem()
        {
            // The movie below has no path, so it resolves to the default profile changed here.
            TestHost.Default.EnhanceBanners = false;
            var movie = TestHost.Item<Movie>(TestHost.Image(800, 150, 200, 30, 30), type: ImageType.Banner);

            Assert.Null(_host.ImageProcessor.GetSupportedEnhancer(movie, ImageType.Banner));
        }

        private string Key(BaseItem item, ImageType imageType = ImageType.Primary)
        {
            // GetSupportedEnhancer returns null when nothing claims the item. Callers must
            // therefore pass an item and image type that some adapter claims.
            return _host.ImageProcessor.GetSupportedEnhancer(item, imageType).GetConfigurationCacheKey(item, imageType);
        }

        /// <summary>A fresh default profile with one setting changed (image sets build on first use).</summary>
        private static void Change(string setting)
        {
            // A path-less profile replaces "default" as a whole, so only the one chosen setting
            // differs from the defaults the first key was built on.
            var profile = new ProfileDefinition();
            switch (setting)
            {
                case "image set": profile.ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "Case" }; break;
                case "rotation": profile.ImageSets[CAItemType.Movie] = new ImageSetDef { ImageSetName = "MetroCase", Rotation = 10 }; break;
                case "overlay path": profile.Overlays["3d"].Path = "Default"; break;
                case "overlay position": profile.Overlays["Subtitles"].Position = "Upper Left"; break;
                case "overlay include types": profile.Overlays["Mediainfo"].IncludeTypes.Remove("Video"); break;
                case "custom overlay path": profile.CustomOverlayPath = "/elsewhere"; break;
                case "cover by definition": profile.CoverByDefinition = false; break;
                case "use container type": profile.UseContainerType = true; break;
                case "use art aspect": profile.UseArtAspect = true; break;
                case "type map": profile.TypeMap["HD"] = "UHD"; break;
                // "nothing" still swaps in a new profile object, so the key must depend on setting
                // values, not on which instance holds them.
                case "nothing": break;
            }
            Plugin.Config.Profiles["default"] = profile;
        }

        [Theory]
        [InlineData("image set", true)]
        [InlineData("rotation", true)]
        [InlineData("overlay path", true)]
        [InlineData("overlay position", true)]
        [InlineData("overlay include types", true)]
        [InlineData("custom overlay path", true)]
        [InlineData("cover by definition", true)]
        [InlineData("use container type", true)]
        [InlineData("use art aspect", true)]
        [InlineData("type map", true)]
        [InlineData("nothing", false)]
        public void CacheKey_ChangesWithASettingThatChangesTheImage(string setting, bool changes)
        {
            var movie = TestHost.Item<Movie>(TestHost.Image(400, 600, 200, 30, 30));
            var before = Key(movie);

            Change(setting);

            // Each listed setting changes the drawn image, so it must change the key; an unchanged
            // profile must give the same key.
            Assert.Equal(changes, Key(movie) != before);
        }

        [Theory]
        [InlineData("Episode", null, "Episode")]
        [InlineData("Game", "SnesGame", "Game")]
        [InlineData("Audio", null, "Album")]
        public void CacheKey_ChangesWithTheImageSetThatDrawsTheItem(string itemType, string display, string setKey)
        {
            // setKey names the image set that draws this item: "Episode", "Game" even when the
            // display type is "SnesGame", and "Album" for Audio.
            var item = ExampleHost.CreateItem(itemType).With(TestHost.Image(400, 600, 200, 30, 30));
            item.DisplayMediaType = display;
            var before = Key(item);

            var profile = new ProfileDefinition();
            profile.ImageSets[setKey] = new ImageSetDef { ImageSetName = "Case" };
            Plugin.Config.Profiles["default"] = profile;

            Assert.NotEqual(before, Key(item));
        }

        [Fact]
        public void CacheKey_IgnoresCoverByDefinitionForThumbs()
        {
            var movie = TestHost.Item<Movie>(TestHost.Image(800, 450, 200, 30, 30), type: ImageType.Thumb);
            var before = Key(movie, ImageType.Thumb);

            // CoverByDefinition does change primary-image keys (see above), but it must leave
            // thumb keys untouched.
            Change("cover by definition");

            Assert.Equal(before, Key(movie, ImageType.Thumb));
        }

        [Theory]
        [InlineData("codec")]
        [InlineData("subtitle")]
        [InlineData("display media type")]
        public void CacheKey_ChangesWithTheItemDataTheImageShows(string change)
        {
            var movie = TestHost.Item<Movie>(TestHost.Image(400, 600, 200, 30, 30));
            var before = Key(movie);

            switch (change)
            {
                // New video or subtitle streams and a display media type all change what the image
                // shows, so each must give a new key.
                case "codec": movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Video, Codec = "hevc" }); break;
                case "subtitle": movie.MediaStreams.Add(new MediaStream { Type = MediaStreamType.Subtitle, Language = "eng" }); break;
                case "display media type": movie.DisplayMediaType = "Blu-ray"; break;
            }

            Assert.NotEqual(before, Key(movie));
        }

        [Fact]
        public void CacheKey_ChangesWhenABoxSetGainsAMember()
        {
            var boxSet = TestHost.Item<BoxSet>(TestHost.Image(400, 600, 200, 30, 30));
            var before = Key(boxSet);

            // Adding a child must give the box set a new key.
            boxSet.Children.Add(new Movie());

            Assert.NotEqual(before, Key(boxSet));
        }
    }
}
