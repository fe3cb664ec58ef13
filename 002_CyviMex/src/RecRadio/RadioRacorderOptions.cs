/*
 * Holds the settings for one recording run; the CommandLine parser fills each property from the
 * flag named in its Option attribute, where single letters take one dash and longer names take
 * two.
 */
using CommandLine;

namespace CyviMex.RecRadio
{
    public class RadioRacorderOptions
    {
        [Option('o')]
        public string OutputFile { get; set; }
        [Option('s')]
        public string Service { get; set; }
        [Option('c')]
        public string Channel { get; set; }
        [Option('u')]
        public string User { get; set; }
        [Option('p')]
        public string Pass { get; set; }
        /// <summary>
        /// Kept as text, like the date, time and margin options below; nothing here checks or
        /// converts the value.
        /// </summary>
        [Option('i')]
        public string ParentProcessId { get; set; }

        /// <summary>
        /// Switch options stay false unless their flag appears on the command line.
        /// </summary>
        [Option("timefree")]
        public bool TimeFree { get; set; }
        [Option("sdt")]
        public string StartDateTime { get; set; }
        [Option("edt")]
        public string EndDateTime { get; set; }

        [Option("repeat")]
        public bool Repeat { get; set; }

        [Option("gettitle")]
        public bool GetTitle { get; set; }

        [Option("cp")]
        public string CopyPath { get; set; }

        [Option("cpf")]
        public string CopyFormat { get; set; }

        [Option("addiTunes")]
        public bool AddiTunes { get; set; }

        [Option("pfm")]
        public string Pfm { get; set; }

        [Option("smargin")]
        public string StartMargin { get; set; }

        [Option("removeStationNameText")]
        public bool RemoveStationNameText { get; set; }
        [Option("removeTimeFreeText")]
        public bool RemoveTimeFreeText { get; set; }

        [Option("suspend")]
        public bool Suspend { get; set; }
    }
}
