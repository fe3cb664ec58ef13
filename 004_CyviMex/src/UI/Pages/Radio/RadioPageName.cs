/*
 * String identifiers for the radio tab's sub-pages: the user's stations, searches, reservations,
 * sound capture, recording, station view and on-demand program search. Each value is the lowercase
 * form of its constant's name.
 */
namespace CyviMex.UI.Pages.Radio {
    public static class RadioPageName
    {
        //ラジオタブ
        public const string MyRadio = "myradio";
        public const string Search = "search";
        public const string ProgramSearch = "programsearch"; //自分で結果を表示できなく、野良で使う
        public const string Reserve = "reserve";
        public const string Soundcapture = "soundcapture";
        public const string Lion = "lion";
        public const string Recording = "recording";
        public const string Station = "station";
        public const string SearchRadiruOnDemand = "searchradiruondemand";
        public const string Programradiruondemand = "programradiruondemand";
        public const string SearchOnsen = "searchonsen";
    }
}
