namespace CyviMex.Common
{
    /// <summary>
    /// 音楽ライブラリの1行。動画ライブラリと同じ項目を持つ。
    /// </summary>
    public class MusicLibraryItem : VideoLibraryItem
    {
    }
}
