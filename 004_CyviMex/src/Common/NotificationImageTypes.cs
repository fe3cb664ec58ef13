/*
 * String keys that pick a notification's image category. Each key is matched as the exact text
 * shown, so the value of Infomation stays spelled "infomation".
 */
namespace CyviMex.Common {
    public static class NotificationImageTypes {
        public const string Video = "video";
        public const string Music = "music";
        public const string Radio = "radio";
        public const string Library = "library";
        public const string Setting = "setting";
        public const string Infomation = "infomation";
        public const string Update = "update";
        public const string Question = "question";
    }
}
