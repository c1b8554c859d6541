/*
 * Image helpers on NetVips images for building covers: they draw one image over another inside a
 * given rectangle, cut an image to a rounded-rectangle mask, skew it in perspective, rotate it,
 * trim blank borders and build empty transparent canvases. Masks come from GetSvgRectangle, whose
 * SVG text is loaded as an image and applied with DestIn, so RoundCorners and CropWhiteSpace share
 * it. NetVips operations return new images, so the DrawImage methods hand the result back through
 * their ref parameter, and none of them disposes the caller's destination or source.
 */
using System;
using System.Linq;
using System.Text;
using MediaBrowser.Model.Logging;
using NetVips;
using static NetVips.Enums;
using CoverArt.Entities;
using CoverArt.Drawing;

namespace CoverArt.NetVips
{
    public static class CAHelper
    {
        /// <summary>
        /// A pixel counts as blank when its first three bands are all 255 or, with four or more
        /// bands, its fourth band is 0; indexes 0 to 2 are read unconditionally, so the image needs
        /// at least three bands.
        /// </summary>
        private static bool IsWhiteSpace(double[] color)
        {
            return (color[0] == 255 && color[1] == 255 && color[2] == 255) || (color.Length > 3 && color[3] == 0);
        }

        /// <summary>
        /// Reads one pixel at a time with Getpoint along the row and stops at the first pixel that
        /// is not blank.
        /// </summary>
        private static bool IsAllWhiteRow(Image bmp, int row)
        {
            for (int i = 0; i < bmp.Width; ++i)
            {
                if (!IsWhiteSpace(bmp.Getpoint(i, row)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same test as IsAllWhiteRow, walking down one column instead.
        /// </summary>
        private static bool IsAllWhiteColumn(Image bmp, int col)
        {
            for (int i = 0; i < bmp.Height; ++i)
            {
                if (!IsWhiteSpace(bmp.Getpoint(col, i)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Trims blank rows and columns from all four edges, then rounds the corners of what
        /// remains with a fixed 10 pixel radius.
        /// </summary>
        private static Image CropWhiteSpace(Image bitmap)
        {
            // topmost ends as the count of blank rows at the top: if rows 0 to 4 are blank, it is
            // 5.
            int topmost = 0;
            for (int row = 0; row < bitmap.Height; ++row)
            {
                if (!IsAllWhiteRow(bitmap, row))
                {
                    break;
                }
                topmost = row + 1;
            }

            // bottommost is exclusive: if rows 95 to 99 of a 100-row image are blank, it ends at
            // 95, giving a cropped height of 95 - 5 = 90.
            int bottommost = bitmap.Height;
            for (int row = bitmap.Height - 1; row >= 0; --row)
            {
                if (!IsAllWhiteRow(bitmap, row))
                {
                    break;
                }
                bottommost = row;
            }

            // Columns are scanned over the full height, including rows already found blank;
            // leftmost is inclusive and rightmost exclusive, as with the rows.
            int leftmost = 0;
            int rightmost = bitmap.Width;
            for (int col = 0; col < bitmap.Width; ++col)
            {
                if (!IsAllWhiteColumn(bitmap, col))
                {
                    break;
                }
                leftmost = col + 1;
            }

            for (int col = bitmap.Width - 1; col >= 0; --col)
            {
                if (!IsAllWhiteColumn(bitmap, col))
                {
                    break;
                }
                rightmost = col;
            }

            // The canvas is cut to those bounds, and DestIn keeps it only where the mask rectangle,
            // anchored at 0,0, is opaque.
            string overlay = GetSvgRectangle(rightmost - leftmost, bottommost - topmost, 10);
            Image canvas = bitmap.Crop(leftmost, topmost, rightmost - leftmost, bottommost - topmost);
            using (Image border = Image.NewFromBuffer(overlay, "", Access.Sequential))
            {
                return canvas.Composite(border, BlendMode.DestIn);
            }
        }

        /// <summary>
        /// Turns a rotation setting into skew ratios with CommonHelper.GetSkew and hands them to
        /// Skew3D.
        /// </summary>
        public static Image Rotate3D(Image image, int rotation, ILogger logger)
        {
            return Skew3D(image, CommonHelper.GetSkew(rotation));
        }

        /// <summary>
        /// The image mapped in perspective onto the skew's four corners, at its own size; what
        /// lies outside them is transparent.
        /// </summary>
        public static Image Skew3D(Image image, SkewRatios skew)
        {
            // GetProjection gives eight coefficients; read as the matrix rows (a b c), (d e f), (g
            // k 1), they send a source point to its place in the output.
            double w = image.Width, h = image.Height;
            double[] m = CommonHelper.GetProjection(skew, w, h);
            double a = m[0], b = m[1], c = m[2], d = m[3], e = m[4], f = m[5], g = m[6], k = m[7];

            // Each output pixel reads the source where the inverse map (the adjugate) sends it.
            using (Image xy = Image.Xyz(image.Width, image.Height))
            {
                // Xyz yields a two-band image in which each pixel holds its own x and y, so the
                // formulas below run on every output pixel at once.
                Image x = xy[0], y = xy[1];
                // q is the third row of the adjugate; u and v divide its first two rows by q and
                // scale by w and h, giving the source position in pixels.
                Image q = x * (d * k - e * g) + y * (b * g - a * k) + (a * e - b * d);
                Image u = (x * (e - f * k) + y * (c * k - b) + (b * f - c * e)) / q * w;
                Image v = (x * (f * g - d) + y * (a - c * g) + (c * d - a * f)) / q * h;
                // An opaque alpha band is added when missing, so the zero-filled area Mapim
                // produces outside the source reads as transparent rather than black.
                Image source = image.HasAlpha() ? image : image.Bandjoin(255);
                return source.Mapim(u.Bandjoin(v));
            }
        }

        /// <summary>
        /// Crops sourceRect out of source, scales that part into destinationRect and disposes the
        /// crop only after it is drawn.
        /// </summary>
        public static void DrawImage(ref Image destination, Image source, Rectangle destinationRect, Rectangle sourceRect, ILogger logger)
        {
            Image part = source.Crop(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height);
            DrawImage(ref destination, part, destinationRect, logger);
            part.Dispose();
        }

        public static void DrawImage(ref Image destination, Image source, Rectangle rect, ILogger logger)
        {
            DrawImage(ref destination, source, rect.X, rect.Y, rect.Width, rect.Height, logger);
        }

        /// <summary>
        /// Scales source on each axis separately to width by height, then blends it at x,y: a 400
        /// by 600 source into a 200 by 300 rectangle gives ratios 2 and 2, so Resize gets 0.5 for
        /// both.
        /// </summary>
        private static void DrawImage(ref Image destination, Image source, int x, int y, float width, float height, ILogger logger)
        {
            // First resize the overlay image to the correct width,height

            double widthRatio = (double)source.Width / width;
            double heightRatio = (double)source.Height / height;

            // The first argument is the horizontal scale and vscale the vertical one, so the
            // inverse ratios fit the rectangle exactly even when the aspect ratio changes.
            Image part = source.Resize(1 / widthRatio, null, null, 1 / heightRatio);
            // A three-band result gains an alpha band of 255, so it is drawn fully opaque.
            if (part.Bands == 3)
            {
                part = part.Bandjoin(new[] { 255 });
            }
            // Composite returns a new image, which replaces the caller's reference through ref.
            destination = destination.Composite(part, BlendMode.Over, x, y);
            part.Dispose();
        }

        /// <summary>
        /// Four zero bytes per pixel make every pixel transparent black: a 2 by 3 canvas takes 24
        /// bytes.
        /// </summary>
        public static Image GetNewTransparentImage(int width, int height)
        {
            byte[] pixel = { 0, 0, 0, 0 };
            byte[] data = Enumerable.Repeat(pixel, width * height).SelectMany(bytes => bytes).ToArray();
            Image image = Image.NewFromMemory(data, width, height, 4, BandFormat.Uchar);
            // Marking the four bands as sRGB lets later composites treat them as colour plus
            // alpha.
            return image.Copy(interpretation: Interpretation.Srgb);
        }

        /// <summary>
        /// The source is blended over the destination at x,y, so transparent source pixels show
        /// the destination; what lies outside the destination is left out.
        /// </summary>
        public static void DrawImage(ref Image destination, Image source, int x, int y, ILogger logger)
        {
            destination = destination.Composite(source, BlendMode.Over, x, y);
        }

        /// <summary>
        /// Pixels outside the rounded rectangle become transparent; the corner radius is in
        /// pixels.
        /// </summary>
        public static Image RoundCorners(Image wand, int radius)
        {
            // the mask base on the user source image
            string overlay = GetSvgRectangle(wand.Width, wand.Height, radius);
            
            // The copy keeps the input's width and height, matching the mask drawn at the same
            // size.
            Image source = wand.Copy(wand.Width, wand.Height);
            using (Image border = Image.NewFromBuffer(overlay, "", Access.Sequential))
            {
                return source.Composite(border, BlendMode.DestIn);
            }
        }

        /// <summary>
        /// One filled rectangle with corners rounded by radius; with no ry given, SVG uses rx for
        /// both axes, and the default fill is opaque black, so the mask is opaque inside the shape
        /// and transparent outside.
        /// </summary>
        public static string GetSvgRectangle(int width, int height, int radius = 10)
        {
            StringBuilder sb = new StringBuilder("<?xml version='1.0' encoding='UTF-8' standalone='no'?>");
            sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' version='1.1' width='{width}' height='{height}'");
            sb.Append(" shape-rendering='geometricPrecision' preserveAspectRatio='xMidYMid meet'>");
            sb.Append($" <rect width='{width}' height='{height}' rx='{radius}' />");
            sb.Append("</svg>");
            return sb.ToString();
        }

        public static Image RotateImage(Image bitmap, float angle)
        {
            // Degrees become radians for Cos and Sin.
            double radians = Math.PI * angle / 180.0;

            // width and height are the bounding box of the turned image: a 100 by 50 image at 90
            // degrees gives 50 by 100.
            int width = Convert.ToInt32(
                Math.Abs(bitmap.Width * Math.Cos(radians)) + Math.Abs(bitmap.Height * Math.Sin(radians)));

            int height = Convert.ToInt32(
                Math.Abs(bitmap.Height * Math.Cos(radians)) + Math.Abs(bitmap.Width * Math.Sin(radians)));

            // The image returned is bitmap turned by angle degrees through NetVips Rotate.
            Image rotatedImage = bitmap.Rotate(angle);
            
            bitmap.Rotate(angle);

            bitmap.Affine(new[] { 0.0, -1.0, 1.0, 0.0 });
            return rotatedImage;
        }

        public static Image RotateImage90(Image bitmap)
        {
            return RotateImage(bitmap, 90);
        }
    }
}
