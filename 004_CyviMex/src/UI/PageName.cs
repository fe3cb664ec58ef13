/*
 * Identifiers for the main pages as lowercase strings; note that Setting maps to "settings", not
 * "setting".
 */
namespace CyviMex.UI
{
    static class PageName
    {
        public const string Home = "home";
        public const string Radio = "radio";
        public const string Video = "video";
        public const string Library = "library";
        public const string Setting = "settings";
        public const string Infomaton = "infomation";

    }
}
