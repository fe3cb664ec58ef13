/*
 * Holds the data shapes that XmlSerializer fills from program-list XML, plus two fixed station
 * descriptors. RadiruOndemandOnAirProgram is the document root, and each repeated data_list child
 * becomes one RadiruOndemandProgram. RadiruOndemandProgramDetail holds headlines, and each
 * headline has its own list of files. Every value is kept as a string, so dates and times are not
 * parsed here. The station classes only build RadioStation objects from constants.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Xml;
using System.Xml.Serialization;

using CyviMex.Common;

namespace CyviMex.Radio
{
    /// <summary>
    /// XmlRoot applies only when this class is the document root; nested inside
    /// RadiruOndemandOnAirProgram, the element name comes from the XmlElement on the list property.
    /// </summary>
    [XmlRoot("data_list")]
    public class RadiruOndemandProgram
    {
        /// <summary>
        /// An element missing from the XML leaves its property null; no value is validated.
        /// </summary>
        [XmlElement("close_time")]
        public string close_time { get; set; }

        [XmlElement("corner_id")]
        public string corner_id { get; set; }

        [XmlElement("corner_name")]
        public string corner_name { get; set; }
    
        [XmlElement("detail_json")]
        public string detail_json { get; set; }

        [XmlElement("link_url")]
        public string link_url { get; set; }

        [XmlElement("media_code")]
        public string media_code { get; set; }

        [XmlElement("onair_date")]
        public string onair_date { get; set; }

        [XmlElement("open_time")]
        public string open_time { get; set; }

        [XmlElement("program_name")]
        public string program_name { get; set; }

        [XmlElement("site_id")]
        public string site_id { get; set; }

        [XmlElement("thumbnail_c")]
        public string thumbnail_c { get; set; }

        [XmlElement("thumbnail_p")]
        public string thumbnail_p { get; set; }


    }

    [XmlRoot("onair_date_list")]
    public class RadiruOndemandOnAirProgram
    {
        [XmlElement("onair_date")]
        public string onair_date { get; set; }

        [XmlElement("close_time")]
        public string close_time { get; set; }

        /// <summary>
        /// XmlElement on a List maps repeated sibling data_list elements straight into the list
        /// with no wrapper element, so three data_list children give three programs.
        /// </summary>
        [XmlElement("data_list")]
        public List<RadiruOndemandProgram> RadiruOndemandPrograms { get; set; }

    }

    /// <summary>
    /// Has no Xml attributes, so XmlSerializer maps each property to an element with exactly the
    /// property's name.
    /// </summary>
    public class RadiruOndemandProgramDetail
    {
        public string media_code { get; set; }

        public string media_name { get; set; }

        public string media_type { get; set; }

        public string mode { get; set; }

        public string navi { get; set; }

        public string navi_name { get; set; }

        public string noindex_flag  { get; set; }

        public string official_url { get; set; }

        public string program_name { get; set; }

        public string schedule { get; set; }

        public string share_url { get; set; }

        public string site_detail { get; set; }

        public string site_id { get; set; }

        public string site_logo { get; set; }

        public string thumbnail_c { get; set; }

        public string thumbnail_p { get; set; }

        /// <summary>
        /// Without XmlElement, XmlSerializer expects a wrapper element named detail_list around the
        /// items, unlike the inline lists in the other classes.
        /// </summary>
        public List<RadiruOndemandProgramDetailList> detail_list { get; set; }

    }

    public class RadiruOndemandProgramDetailList
    {
        [XmlElement("headline_id")]
        public string headline_id { get; set; }

        [XmlElement("headline")]
        public string headline { get; set; }

        [XmlElement("headline_sub")]
        public string headline_sub { get; set; }

        [XmlElement("headline_image")]
        public string headline_image { get; set; }

        [XmlElement("site_detail")]
        public string site_detail { get; set; }

        /// <summary>
        /// Inline list: each file_list element directly under a headline becomes one entry.
        /// </summary>
        [XmlElement("file_list")]
        public List<RadiruOndemandProgramDetailFileList> file_list { get; set; }

    }

    [XmlRoot("file_list")]
    public class RadiruOndemandProgramDetailFileList {
        [XmlElement("seq")]
        public string seq { get; set; }

        [XmlElement("file_id")]
        public string file_id { get; set; }

        [XmlElement("file_title")]
        public string file_title { get; set; }

        [XmlElement("file_title_sub")]
        public string file_title_sub { get; set; }

        [XmlElement("basefile")]
        public string basefile { get; set; }

        [XmlElement("file_name")]
        public string file_name { get; set; }

        [XmlElement("open_time")]
        public string open_time { get; set; }

        [XmlElement("close_time")]
        public string close_time { get; set; }

        [XmlElement("aa_contents_id")]
        public string aa_contents_id { get; set; }

        [XmlElement("aa_measurement_id")]
        public string aa_measurement_id { get; set; }

        [XmlElement("aa_vinfo1")]
        public string aa_vinfo1 { get; set; }

        [XmlElement("aa_vinfo2")]
        public string aa_vinfo2 { get; set; }

        [XmlElement("aa_vinfo3")]
        public string aa_vinfo3 { get; set; }

        [XmlElement("aa_vinfo4")]
        public string aa_vinfo4 { get; set; }

        [XmlElement("onair_date")]
        public string onair_date { get; set; }

    }

    public class RadiruOndemandStationInfo
    {
        /// <summary>
        /// Builds a new RadioStation on each call, with a constant service, area, id and name and
        /// an empty image, so changing the result does not affect later calls.
        /// </summary>
        public static RadioStation get()
        {
            RadioStation radioStation = new RadioStation();

            radioStation.Service = "radiru";
            radioStation.Area = new RadioStationArea();
            radioStation.Area.Id = "tokyo";
            radioStation.Id = "tokyo_ondemand";
            radioStation.Name = "らじる★らじる 聴き逃しサービス";
            radioStation.Image = "";

            return radioStation;
        }
    }

    public class RadiruOndemandGogakuStationInfo
    {
        /// <summary>
        /// Same as RadiruOndemandStationInfo.get except for Id and Name, which tell the two
        /// descriptors apart.
        /// </summary>
        public static RadioStation get()
        {
            RadioStation radioStation = new RadioStation();

            radioStation.Service = "radiru";
            radioStation.Area = new RadioStationArea();
            radioStation.Area.Id = "tokyo";
            radioStation.Id = "tokyo_gogaku";
            radioStation.Name = "NHKゴガク(聴き逃し)";
            radioStation.Image = "";

            return radioStation;
        }
    }
}
