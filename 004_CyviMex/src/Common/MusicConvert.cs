using System.Threading.Tasks;

namespace CyviMex.Common
{
    /// <summary>
    /// 音楽ファイルの変換。変換そのものは VideoConvert が行う。
    /// </summary>
    static class MusicConvert
    {
        public static Task StartAsync(string filePath, string newFilePath, string mediaType, string metaOption, bool isShowDialog)
        {
            return new VideoConvert().StartAsync(filePath, newFilePath, mediaType, metaOption, isShowDialog);
        }
    }
}
