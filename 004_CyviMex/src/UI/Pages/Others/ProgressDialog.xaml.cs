/*
 * A window whose close button asks the user to confirm cancelling, and closes only on a Yes
 * answer.
 */
using System.Windows;

namespace CyviMex.UI.Pages.Others
{
    /// <summary>
    /// ProgressDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the window open.
            if(MessageBox.Show("キャンセルしますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) is MessageBoxResult.Yes) {
                Close();
            }
            
        }
    }
}
