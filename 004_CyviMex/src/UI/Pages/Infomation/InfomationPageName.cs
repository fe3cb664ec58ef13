/*
 * String identifiers for the pages of the information section.
 */
namespace CyviMex.UI.Pages.Infomation
{
    static class InfomationPageName
    {
        public const string List = "list";
        public const string Howto = "howto";
        public const string News = "news";
    }
}
