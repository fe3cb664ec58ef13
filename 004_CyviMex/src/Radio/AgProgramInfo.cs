/*
 * Holds one programme's title, rp, start and end times, personality and description as settable
 * properties, with no validation.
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

        public AgProgramInfo()
        {
        }
    }
}
