using CyviMex.Common;

namespace CyviMex.Radio
{
    public class RadioStationArea
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Service keys compared as exact strings; casing differs between entries (for example "Onsen"
    /// versus "nhkgogaku") and must be kept as is.
    /// </summary>
    public class RadioStationNames
    {
        #region Radio

        /// <summary>
        /// Radiko and RadikoTimeFree are distinct keys, so live and time-free entries are told
        /// apart by this value alone.
        /// </summary>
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

        /// <summary>
        /// The Web group keys are plain identifiers like the Radio group; only the region separates
        /// them, not the value.
        /// </summary>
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
