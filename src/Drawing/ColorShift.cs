using System.Globalization;

namespace CoverArt.Drawing
{
    /// <summary>
    /// The tint of a frame. Tinted frames ship as resources named "&lt;frame&gt;_&lt;GetHash()&gt;".
    /// </summary>
    public class ColorShift
    {
        public float RedShift { get; set; }
        public float GreenShift { get; set; }
        public float BlueShift { get; set; }

        /// <summary>
        /// The three shifts in thousandths, e.g. BDColor (0, 0.125, 0.32) gives "0_125_320".
        /// </summary>
        public string GetHash()
        {
            return string.Join("_", Part(RedShift), Part(GreenShift), Part(BlueShift));
        }

        private static string Part(float shift)
        {
            return ((int)System.Math.Round(shift * 1000)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
