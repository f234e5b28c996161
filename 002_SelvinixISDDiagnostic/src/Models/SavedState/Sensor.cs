using System.Xml.Serialization;

namespace Selvinix.ISD.Diagnostic.Models.SavedState
{
    /// <summary>
    /// The saved texts of one sensor; the ID is written as an attribute.
    /// </summary>
    public class Sensor
    {
        [XmlAttribute]
        public int ID { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Position { get; set; } = string.Empty;
    }
}
