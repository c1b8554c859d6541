/*
 * Pairs an image set name ("Case" unless set) with a rotation; the ImageSet built from them is
 * excluded from XML serialization.
 */
using System.Xml.Serialization;

namespace CoverArt.Entities
{
    public class ImageSetDef
    {
        private string _imageSetName = "Case";

        public string ImageSetName
        {
            get { return _imageSetName; }
            set { _imageSetName = value; }
        }

        public int Rotation { get; set; }

        [XmlIgnore]
        public BaseImageSet ImageSet { get; set; }
    }
}
