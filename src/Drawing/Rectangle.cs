/*
 * Three mutable integer structs for positions and extents. Rectangle's second constructor only
 * spreads a Point and a Size into its four fields: Point(10, 20) with Size(300, 450) gives X=10,
 * Y=20, Width=300, Height=450. Nothing rejects negative sizes.
 */
namespace CoverArt.Drawing
{
    /// <summary>
    /// Value types, so a copied rectangle can be changed without touching the image set's own.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rectangle(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public int Width;
        public int Height;

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
