using System.Windows.Controls;

namespace CyviMex.UI.Pages.Library
{
    /// <summary>
    /// 動画ライブラリ（どのメニューからも開かれない）
    /// </summary>
    public class Video : Page
    {
        public Video()
        {
            Title = "library.video";
        }
    }

    /// <summary>
    /// 音楽ライブラリ（どのメニューからも開かれない）
    /// </summary>
    public class Music : Page
    {
        public Music()
        {
            Title = "library.music";
        }
    }

    /// <summary>
    /// カテゴリー編集（どのメニューからも開かれない）
    /// </summary>
    public class CategoryEdit : Page
    {
        public CategoryEdit()
        {
            Title = "library.categoryedit";
        }

        public void ResetCategoryListView()
        {
        }
    }
}
