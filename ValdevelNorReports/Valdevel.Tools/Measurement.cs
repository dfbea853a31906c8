using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Valdevel.Windows.Infrastructure
{
    public class MeasurementValue
    {
        public DateTime Time { get; set; }
        public string Parameter { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One measurement: its name, its mode and its values. A measurement file reads
    /// &lt;Measurement Name="Site A" ModeName="Level"&gt;&lt;Value Time="2026-05-04T08:00:00"
    /// Parameter="LAeq"&gt;55.2&lt;/Value&gt;&lt;/Measurement&gt;, numbers in the invariant culture.
    /// </summary>
    public class Measurement
    {
        public string Name { get; set; }
        public string ModeName { get; set; }
        public List<MeasurementValue> Values { get; } = new List<MeasurementValue>();

        /// <summary>
        /// Throws when the file is missing or holds no measurement.
        /// </summary>
        public static Measurement Load(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            if (root.Name != "Measurement")
            {
                throw new InvalidDataException("No measurement: " + fileName);
            }
            Measurement measurement = new Measurement { Name = (string)root.Attribute("Name"), ModeName = (string)root.Attribute("ModeName") };
            foreach (XElement value in root.Elements("Value"))
            {
                measurement.Values.Add(new MeasurementValue { Time = (DateTime)value.Attribute("Time"), Parameter = (string)value.Attribute("Parameter"), Value = (double)value });
            }
            return measurement;
        }
    }
}
