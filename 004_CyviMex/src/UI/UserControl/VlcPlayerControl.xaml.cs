/*
 * A WPF user control type with only an empty public constructor, adding no behavior of its own to
 * UserControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interactivity;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// VlcPlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VlcPlayerControl : System.Windows.Controls.UserControl
    {
        public VlcPlayerControl()
        {
        }
    }
}
