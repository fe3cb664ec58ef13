/*
 * String identifiers for settings sub-pages; each value is the lowercase form of its constant's
 * name.
 */
namespace CyviMex.UI.Pages.Settings
{
    static class SettingPageName
    {
        public const string GeneralSettings = "generalsettings";
        public const string VideoSettings = "videosettings";
        public const string RadioSettings = "radiosettings";
        public const string ThemeColorSettings = "themecolorsettings";

    }
}
