/*
 * An XML-serializable snapshot of circuits whose Timestamp is written as an attribute.
 */
using System;
using System.Xml.Serialization;

namespace Selvinix.ISD.Diagnostic.Models.SavedState
{
    public class State
    {
        [XmlAttribute]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Starts as an empty array, so it is not null unless assigned.
        /// </summary>
        public Circuit[] Circuits { get; set; } = new Circuit[0];
    }
}
