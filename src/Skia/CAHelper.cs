using System;
using CoverArt.Drawing;
using CoverArt.Entities;
using SkiaSharp;

namespace CoverArt.Skia
{
    /// <summary>Static SkiaSharp helpers; every draw is SrcOver onto premultiplied N32 bitmaps.</summary>
    public static class CAHelper
    {
        /// <summary>A new N32 premultiplied bitmap cleared to fully transparent.</summary>
        public static SKBitmap GetNewTransparentImage(int width, int height)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return bitmap;
        }

        /// <summary>The whole source is scaled into destinationRectangle.</summary>
        public static void DrawImage(this SKBitmap destination, SKBitmap source, Rectangle destinationRectangle)
        {
            DrawImage(destination, source, destinationRectangle, new Rectangle(0, 0, source.Width, source.Height));
        }

        /// <summary>The source is drawn at its own size with its top-left corner at x,y.</summary>
        public static void DrawImage(this SKBitmap destination, SKBitmap source, int x, int y)
        {
            DrawImage(destination, source, new Rectangle(x, y, source.Width, source.Height));
        }

        /// <summary>sourceRectangle of the source is scaled into destinationRectangle.</summary>
        public static void DrawImage(this SKBitmap destination, SKBitmap source, Rectangle destinationRectangle, Rectangle sourceRectangle)
        {
            using (var canvas = new SKCanvas(destination))
            using (var paint = new SKPaint { BlendMode = SKBlendMode.SrcOver, FilterQuality = SKFilterQuality.High, IsAntialias = true })
            {
                canvas.DrawBitmap(source,
                    SKRect.Create(sourceRectangle.X, sourceRectangle.Y, sourceRectangle.Width, sourceRectangle.Height),
                    SKRect.Create(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height),
                    paint);
            }
        }

        /// <summary>A new bitmap of the same size, transparent outside the rounded rectangle of that corner radius.</summary>
        public static SKBitmap RoundCorners(this SKBitmap source, int radius)
        {
            var bitmap = GetNewTransparentImage(source.Width, source.Height);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High })
            using (var shader = SKShader.CreateBitmap(source, SKShaderTileMode.Clamp, SKShaderTileMode.Clamp))
            {
                paint.Shader = shader;
                canvas.DrawRoundRect(SKRect.Create(source.Width, source.Height), radius, radius, paint);
            }
            return bitmap;
        }

        /// <summary>A new bitmap of the same size with the image mapped in perspective onto the skew's four corners.</summary>
        public static SKBitmap Skew3D(this SKBitmap source, SkewRatios skew)
        {
            float w = source.Width, h = source.Height;

            // Projective map of the unit square onto TL, TR, BR, BL.
            var m = CommonHelper.GetProjection(skew, w, h);
            var quad = new SKMatrix((float)m[0], (float)m[1], (float)m[2], (float)m[3], (float)m[4], (float)m[5], (float)m[6], (float)m[7], 1);
            var matrix = SKMatrix.Concat(quad, SKMatrix.CreateScale(1 / w, 1 / h));

            var bitmap = GetNewTransparentImage(source.Width, source.Height);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High })
            {
                canvas.SetMatrix(matrix);
                canvas.DrawBitmap(source, 0, 0, paint);
            }
            return bitmap;
        }

        public static SKBitmap Rotate3D(this SKBitmap source, int rotation)
        {
            return Skew3D(source, CommonHelper.GetSkew(rotation));
        }

        /// <summary>The size is the rotated bounding box: 100x50 at 90 degrees gives 50 wide and 100 high.</summary>
        public static SKBitmap RotateImage(this SKBitmap source, float angle)
        {
            double radians = Math.PI * angle / 180.0;
            double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
            int width = (int)Math.Round(source.Width * cos + source.Height * sin);
            int height = (int)Math.Round(source.Width * sin + source.Height * cos);

            var bitmap = GetNewTransparentImage(width, height);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High })
            {
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees(angle);
                canvas.DrawBitmap(source, -source.Width / 2f, -source.Height / 2f, paint);
            }
            return bitmap;
        }

        public static SKBitmap RotateImage90(this SKBitmap source)
        {
            return RotateImage(source, 90);
        }
    }
}
