/*
 * Describes the XML layout that XmlSerializer maps onto objects for a station schedule document. A
 * radiko root holds stations, and each station has an id, a name and an scd block. The scd block
 * holds a list of per-date progs groups, and each group holds a list of prog entries. Every value
 * stays a string except the two DateTime properties at the end of RadikoProgram.
 */
using CyviMex.Common;
using CyviMex.Radio;
using CyviMex.UI.Pages.Radio;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyviMex.Radio
{
    [XmlRoot("radiko")]
    public class Radiko
    {
        [XmlElement("stations")]
        public RadikoStations stations { get; set; }
    }

    public class RadikoStations
    {
        /// <summary>
        /// The list carries XmlElement rather than XmlArray, so station elements sit directly under
        /// stations with no extra wrapper; the progs and prog lists below work the same way.
        /// </summary>
        [XmlElement("station")]
        public List<RadikoStation> stations { get; set; }
    }

    public class RadikoStation
    {
        [XmlElement("id")]
        public string id { get; set; }

        [XmlElement("name")]
        public string name { get; set; }

        [XmlElement("scd")]
        public Scd scd { get; set; }
    }

    public class Scd
    {
        [XmlElement("progs")]
        public List<RadikoPrograms> programs { get; set; }
    }

    public class RadikoPrograms
    {
        [XmlElement("date")]
        public string date { get; set; }

        [XmlElement("prog")]
        public List<RadikoProgram> program { get; set; }
    }


    public class RadikoProgram
    {
        [XmlElement("title")]
        public string title { get; set; }

        [XmlElement("sub_title")]
        public string sub_title { get; set; }

        [XmlElement("pfm")]
        public string pfm { get; set; }

        [XmlElement("desc")]
        public string desc { get; set; }

        [XmlElement("info")]
        public string info { get; set; }

        [XmlElement("metas")]
        public string metas { get; set; }

        [XmlElement("url")]
        public string url { get; set; }

        [XmlElement("img")]
        public string img { get; set; }

        [XmlElement("ts_in_ng")]
        public string ts_in_ng { get; set; }

        [XmlElement("ts_out_ng")]
        public string ts_out_ng { get; set; }

        /// <summary>
        /// The element is named id, but the property is pid.
        /// </summary>
        [XmlElement("id")]
        public string pid { get; set; }

        /// <summary>
        /// These four have no attribute, but XmlSerializer still maps them to elements named after
        /// the property, as it does for any public read/write property.
        /// </summary>
        public string starttime { get; set; }
        public DateTime startDateTime { get; set; }
        public string endtime { get; set; }
        public DateTime endDateTime { get; set; }

    }
}
