/*
 * Holds the descriptive fields of one community FM station as public strings; the constructor
 * copies each argument into its field, and no value is checked or converted.
 */
namespace CyviMex.Radio
{
    class CommunityFMStasionInfo
    {
        public string Id;
        public string Name;
        public string Area;
        public string Logo;
        public string Link;
        public string StreamUrl;
        public string Service;
        /// <summary>
        /// canPlay is kept as text like the other fields; nothing here interprets it.
        /// </summary>
        public string canPlay;

        public CommunityFMStasionInfo(string service, string id, string name, string area, string streamUrl, string logo, string link, string canPlay)
        {
            this.Service= service;
            this.Id = id;
            this.Name = name;
            this.Area = area;
            this.StreamUrl = streamUrl;
            this.Logo = logo;
            this.Link = link;
            this.canPlay = canPlay;
        }
    }
}
