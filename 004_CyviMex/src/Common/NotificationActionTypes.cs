/*
 * String keys for what a notification does when acted on: open a page, a web address or a folder,
 * or show an error.
 */
namespace CyviMex.Common {
    public static class NotificationActionTypes {
        public const string Page = "page";
        public const string Web = "web";
        public const string Folder = "folder";
        public const string Error = "error";
    }
}
