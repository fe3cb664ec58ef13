/*
 * Holds one schedule entry for a program, filled in by Ag's two scrapers: title, rp, start and end
 * times, personality and description.
 */
using System;

namespace CyviMex.Radio
{
    public class AgProgramInfo
    {
        public string title { get; set; }
        public string rp { get; set; }
        public DateTime startDateTime { get; set; }
        public DateTime endDateTime { get; set; }

        public string personality { get; set; }
        public string description { get; set; }
    }
}
