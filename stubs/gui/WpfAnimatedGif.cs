// Stand-in for WpfAnimatedGif (not served here): ImageBehavior.SetAnimatedSource shows the given
// image in the Image control (the first frame of a GIF; no animation).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty =
            DependencyProperty.RegisterAttached("AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, (d, e) => ((Image)d).Source = (ImageSource)e.NewValue));

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }
    }
}
