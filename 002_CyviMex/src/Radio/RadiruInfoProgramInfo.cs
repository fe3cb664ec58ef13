/*
 * XML shapes for two NHK responses read by RadiruInfo. ProgramInfo models the current-program
 * feed, whose root is channel, and ScheduleInfo models the older daily schedule, whose root is
 * program. Both hold a flat list of item elements, and every field is kept as a string, times
 * included, so any date handling is left to the code that reads them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyviMex.Radio
{
    #region 現在の番組情報

    [XmlRoot("channel")]
    public class ProgramInfo
    {
        /// <summary>
        /// Because the list carries XmlElement, each item element sits directly under channel with
        /// no wrapper element.
        /// </summary>
        [XmlElement("item")]
        public List<ProgramInfoItem> ProgramInfos { get; set; }

    }
    public class ProgramInfoItem
    {
        [XmlElement("station")]
        public string station { get; set; }

        [XmlElement("ch")]
        public string ch { get; set; }

        [XmlElement("index")]
        public string index { get; set; }

        [XmlElement("starttime")]
        public string starttime { get; set; }

        [XmlElement("endtime")]
        public string endtime { get; set; }

        [XmlElement("title")]
        public string title { get; set; }

        [XmlElement("subtitle")]
        public string subtitle { get; set; }

        [XmlElement("rebroad")]
        public string rebroad { get; set; }

        [XmlElement("content")]
        public string content { get; set; }

        [XmlElement("act")]
        public string act { get; set; }

        [XmlElement("music")]
        public string music { get; set; }

        [XmlElement("free")]
        public string free { get; set; }

        [XmlElement("link")]
        public string link { get; set; }

        [XmlElement("hashtag")]
        public string hashtag { get; set; }

        [XmlElement("url_goods")]
        public string url_goods { get; set; }
    }

    #endregion

    #region スケジュール

    [XmlRoot("program")]
    public class ScheduleInfo
    {
        /// <summary>
        /// Uses the same mapping as ProgramInfos: repeated item elements directly under program.
        /// </summary>
        [XmlElement("item")]
        public List<ScheduleInfoItem> ScheduleInfoInfos { get; set; }

    }
    public class ScheduleInfoItem
    {
        [XmlElement("date")]
        public string date { get; set; }

        [XmlElement("ch")]
        public string ch { get; set; }

        [XmlElement("eventid")]
        public string eventid { get; set; }

        /// <summary>
        /// Times are kept as raw text; nothing here parses them.
        /// </summary>
        [XmlElement("starttime")]
        public string starttime { get; set; }

        [XmlElement("endtime")]
        public string endtime { get; set; }

        [XmlElement("title")]
        public string title { get; set; }

        [XmlElement("sound")]
        public string sound { get; set; }

        [XmlElement("rebroad")]
        public string rebroad { get; set; }


        [XmlElement("link")]
        public string link { get; set; }

    }

    


    #endregion
}
