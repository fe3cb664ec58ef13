/*
 * Shows an error text in a modal box with a fixed title, error icon and one OK button.
 */
using System.Windows;


namespace CyviMex.Common
{
    static class ErrorMessage
    {
        //メッセージ表示ここから
        public static void Show(string msg)
        {

            MessageBox.Show(msg, "らじれこ - エラー", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

        }
    }
}
