/*
 * An empty page that shows only its XAML content; Video creates one instance and navigates to it
 * for the "playing" key or the Playing button.
 */
using CyviMex.Common;
using System.Windows;
using System.Windows.Controls;

namespace CyviMex.UI.Pages.Video
{
    /// <summary>
    /// Interaction logic for Playing.xaml
    /// </summary>
    public partial class Playing : Page
    {
        #region CONST&VALUES


        #endregion
        #region EVENT
        #endregion


        public Playing()
        {
            InitializeComponent();
        }
    }
}
