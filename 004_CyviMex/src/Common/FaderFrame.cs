using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace CyviMex.Common
{
    /// <summary>
    /// ページが変わるたびに新しい内容をフェードインさせるフレーム
    /// </summary>
    public class FaderFrame : Frame
    {
        public FaderFrame()
        {
            Navigated += FaderFrame_Navigated;
        }

        private void FaderFrame_Navigated(object sender, NavigationEventArgs e)
        {
            var content = Content as UIElement;
            if (content == null) return;
            content.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200))));
        }
    }
}
