/*
 * Holds one playable station with its service, stream and area data, and finds stations by
 * keyword. Only the fav flag raises PropertyChanged, so bound views refresh when a favourite
 * changes but not when the other properties are edited. RadioStationNames gathers the service name
 * strings; they differ in letter case and must be used exactly as written.
 */
using CyviMex.Common;
using System;
using System.ComponentModel;
using System.Linq;

namespace CyviMex.Radio
{
    /// <summary>
    /// 放送局
    /// </summary>
    public class RadioStation : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Service { get; set; }
        public string Ch { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string StreamUrl { get; set; }
        public string AreaFree { get; set; }
        public RadioStationArea Area { get; set; }
        public bool isTimeFree { get; set; }
        public bool isRadiruOndemand { get; set; }
        public RadiruOndemandProgram RadiruOndemandProgram { get; set; }

        private bool _fav;
        /// <summary>
        /// Setting the same value again still raises the event, because the setter does not compare
        /// old and new values.
        /// </summary>
        public bool fav
        {
            get { return _fav; }
            set { _fav = value; OnPropertyChanged("fav"); }
        }

        /// <summary>
        /// 全放送局から、局名かIDにキーワードを含む局を探す（大文字小文字は区別しない）
        /// </summary>
        public static StationCollection Search(AllStationCollection all, string keyword)
        {
            // Returns a new collection on every call, and the caller owns it; a null all or an
            // empty keyword returns it empty.
            StationCollection result = new StationCollection();
            if (all == null || string.IsNullOrEmpty(keyword)) return result;
            // Iterates a list copy of all, so the loop does not enumerate all directly.
            foreach (RadioStation station in all.ToList())
            {
                // Matches a substring in Name or Id, ignoring case and treating null as empty;
                // e.g. keyword "fm" matches a Name of "NHK-FM".
                if ((station.Name ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0
                    || (station.Id ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // When several stations share an Id, only the first one met is added.
                    if (!result.Any(s => s.Id == station.Id)) result.Add(station);
                }
            }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // The null-conditional call means nothing happens when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class RadioStationArea
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class RadioStationNames
    {
        #region Radio

        public const string Radiko = "radiko";

        public const string RadikoTimeFree = "radikoTimeFree";

        public const string Radiru = "radiru";

        public const string ListenRadio = "listenradio";

        public const string Ag = "ag";

        public const string Jcba = "jcba";

        public const string CommunityFM = "communityfm";

        public const string Ottava = "ottava";

        public const string Suono = "suono";

        #endregion

        #region Web

        public const string NhkGogaku = "nhkgogaku";

        public const string Onsen = "Onsen";

        public const string Shoutcast = "Shoutcast";

        public const string BackstageCafe = "backstageCafe";

        public const string Wrep = "WREP";

        public const string FmSetagaya = "FmSetagaya";

        public const string ShibuyaCrossFM = "ShibuyaCrossFM";

        public const string AmebaRadio = "AmebaRadio";

        public const string NonstopCasiopea = "nonstopcasiopea";

        public const string SoundBrowser = "soundbrowser";

        public const string Others = "others";

        #endregion

    }
}
