/*
 * Holds the four corners of a skewed frame as fractions of image width and height;
 * CommonHelper.GetProjection scales them by the real size, so a TRx of 1 lands at x = width.
 */
namespace CoverArt.Entities
{
    public struct SkewRatios
    {
        public double TLx;
        public double TLy;
        public double TRx;
        public double TRy;
        public double BLx;
        public double BLy;
        public double BRx;
        public double BRy;

        public SkewRatios(double tlx, double tly, double trx, double tryy, double blx, double bly, double brx, double bry)
        {
            TLx = tlx;
            TLy = tly;
            TRx = trx;
            TRy = tryy;
            BLx = blx;
            BLy = bly;
            BRx = brx;
            BRy = bry;
        }
    }
}
