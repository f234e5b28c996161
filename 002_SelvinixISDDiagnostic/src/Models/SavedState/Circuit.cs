using System.Xml.Serialization;

namespace Selvinix.ISD.Diagnostic.Models.SavedState
{
    /// <summary>
    /// The saved texts of one circuit and its sensors; the ID is written as an attribute.
    /// </summary>
    public class Circuit
    {
        [XmlAttribute]
        public int ID { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Info { get; set; } = string.Empty;

        public string MachineName { get; set; } = string.Empty;

        public string MachinePosition { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty rather than null, like <see cref="State.Circuits"/>.
        /// </summary>
        public Sensor[] Sensors { get; set; } = new Sensor[0];
    }
}
