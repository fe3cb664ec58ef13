namespace CyviMex.Radio
{
    /// <summary>
    /// NHK 番組表 API (list/{area}/{service}/{date}.json) の番組の形
    /// </summary>
    public class RadiruScheduleJson
    {
        public class Program
        {
            public string id { get; set; }
            public string start_time { get; set; }
            public string end_time { get; set; }
            public string title { get; set; }
            public string subtitle { get; set; }
            public string content { get; set; }
            public string act { get; set; }
            public Url url { get; set; }
            public Images images { get; set; }
        }

        public class Url
        {
            public string pc { get; set; }
        }

        public class Images
        {
            public Img thumbnail_m { get; set; }
        }

        public class Img
        {
            public string url { get; set; }
        }
    }
}
