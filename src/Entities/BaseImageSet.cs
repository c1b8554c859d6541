/*
 * Holds the layout and drawing settings for one kind of cover frame: fixed font names, case and
 * spine rectangles, colour shifts per media type, and per-instance options such as position,
 * rotation, 3D and corner flags. Setting Rotation rebuilds the Skew corners through
 * CommonHelper.GetSkew. IsMulti is worked out by checking Name against the list of multi-image set
 * types the first time it is read. Subclasses supply the frame file for a given frame type.
 */
using System;
using System.Collections.Generic;
using CoverArt.Drawing;

namespace CoverArt.Entities
{
    public abstract class BaseImageSet
    {
        /// <summary>
        /// Font file names are turned into extracted file paths through GetFontParam.
        /// </summary>
        public static string MetroFont = "seguisb.ttf";
        public static string SubtitleFont = "impact.ttf";

        /// <summary>
        /// Names of image sets that combine several images; IsMulti checks Name against this list,
        /// and the match is case-sensitive because List.Contains uses default string equality.
        /// </summary>
        public static List<string> MultiImageSetTypes = new List<string> { "Collage", "Stack", "Fan", "CaseFan", "Discs", "SideCaseDiscs", "ClearCaseDiscs", "FlatCaseDiscs", "OpenCaseDiscs", "DiamondDiscs", "SapphireDiscs", "CaseCDs", "SideCaseCDs", "ClearCaseCDs", "FlatCaseCDs", "MetroCaseCDs", "SapphireCDs", "DiamondCDs" };

        protected static Rectangle CaseRectangle = new Rectangle(15, 85, 511, 661);
        public static Rectangle MetroTextRectangle = new Rectangle(0, 5, 650, 900);
        protected static Rectangle SideCaseRectangle = new Rectangle(86, 19, 514, 748);
        protected static Rectangle CaseRectangle3D = new Rectangle(30, 78, 510, 702);
        protected static Rectangle SpineRectangle3D = new Rectangle(5, 78, 534, 702);

        protected static ColorShift BDColor = new ColorShift { GreenShift = 0.125f, BlueShift = .32f };
        protected static ColorShift WMVColor = new ColorShift { GreenShift = .1457286f, RedShift = .3718593f };
        protected static ColorShift AVIColor = new ColorShift { GreenShift = .3366834f, RedShift = .4472362f };
        protected static ColorShift XvidColor = new ColorShift { RedShift = .08492468f, BlueShift = .04572862f, GreenShift = .1608041f };
        protected static ColorShift DVColor = new ColorShift { BlueShift = .3371859f };
        protected static ColorShift TVColor = new ColorShift { BlueShift = .3371859f };
        protected static ColorShift TrailerColor = new ColorShift { RedShift = .08492468f, BlueShift = .04572862f, GreenShift = .1608041f };
        protected static ColorShift BoxSetColor = new ColorShift { RedShift = .08492468f, BlueShift = .04572862f, GreenShift = .1608041f };
        protected static ColorShift RemoteColor = new ColorShift { RedShift = .08492468f, BlueShift = .04572862f, GreenShift = .1608041f };

        public Rectangle RootPosition = new Rectangle(15, 90, 585, 750);
        public Rectangle BannerPosition = new Rectangle(38, 5, 758, 140);

        public bool RequiresTransparency = true;
        public bool Is3D;
        public bool FrameOnTop;
        public bool RoundCorners;
        public bool DrawSeasonNumber;
        public bool JustOverlays;
        public ChildImageType ChildImageType;
        public bool JustRoundCorners;

        private int _rotation;
        public int WidthAdjustment;
        /// <summary>
        /// Null until IsMulti is first read or set; after that the cached value is returned, so
        /// changing Name later does not change IsMulti.
        /// </summary>
        private bool? _isMulti;

        // Rotation and SkewAngle
        public SkewRatios Skew = new SkewRatios(0, 0, .9, .055, 0, 1, .9, .945);
        public int MultiIndicatorXOffset = 90;
        public int MultiIndicatorY = 25;

        public string Name { get; protected set; }

        public int Rotation
        {
            get { return _rotation; }
            // Each set replaces Skew with CommonHelper.GetSkew(value); for example 6 gives
            // foreshortening 1 - 0.015*6 = 0.91 and offset 0.005*6 = 0.03, so Skew becomes (0, 0,
            // .91, .03, 0, 1, .91, .97), while 0 gives the flat square (0, 0, 1, 0, 0, 1, 1, 1).
            set
            {
                _rotation = value;
                Skew = CommonHelper.GetSkew(_rotation);
            }

        }

        public bool IsMulti
        {
            get
            {
                if (!_isMulti.HasValue)
                {
                    _isMulti = MultiImageSetTypes.Contains(Name);
                }

                return _isMulti.Value;
            }
            set => _isMulti = value;
        }

        public abstract string GetFrameFile(string frameType);

        public static string GetFontParam(string fontFile)
        {
            return Plugin.Instance.GetExtractedFontFilePath(fontFile);
        }

        protected BaseImageSet()
        {
        }
    }
}
