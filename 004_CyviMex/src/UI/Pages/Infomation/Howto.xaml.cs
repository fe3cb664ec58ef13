/*
 * Code-behind for a page that only loads its XAML layout and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyviMex.UI.Pages.Infomation
{
    /// <summary>
    /// Howto.xaml の相互作用ロジック
    /// </summary>
    public partial class Howto : Page
    {
        public Howto()
        {
            InitializeComponent();
        }
    }
}
