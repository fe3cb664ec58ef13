/*
 * String identifiers for library sub-pages. Each value starts with "library" except CategoryEdit,
 * which is "categoryeditvideo".
 */
namespace CyviMex.UI.Pages.Library
{
    static class LibraryPageName
    {
        public const string Video = "libraryvideo";
        public const string Music = "librarymusic";
        public const string Radio = "libraryradio";

        public const string CategoryEdit = "categoryeditvideo";

        public const string Playing = "libraryplaying";

    }
}
