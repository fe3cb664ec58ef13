/*
 * Plain data shapes bound by the Radiru on-demand page: one headline with its list of files, each
 * file carrying display text, a playable file address, and start and end times used for recording.
 */
using System;
using System.Collections.Generic;

namespace CyviMex.UI.Pages.Radio
{
    class ProgramRadiruOnDemandListItem
    {
        public string headline { get; set; }
        public string headline_id { get; set; }
        public string headline_sub { get; set; }
        public string headline_image { get; set; }
        public List<ProgramRadiruOnDemandListFileItem> file_list { get; set; }
    }
    class ProgramRadiruOnDemandListFileItem
    {
        public string title { get; set; }
        public string headline { get; set; }
        public string onAir { get; set; }
        public string closeTime { get; set; }
        public string file { get; set; }
        /// <summary>
        /// start and end stay at default(DateTime) when the page could not derive them.
        /// </summary>
        public DateTime start { get; set; }
        public DateTime end { get; set; }
    }
}
