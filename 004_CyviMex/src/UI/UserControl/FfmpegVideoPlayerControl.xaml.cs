using CyviMex.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// FfmpegVideoPlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FfmpegVideoPlayerControl : System.Windows.Controls.UserControl
    {
    }
}
