/*
 * Page whose handlers persist color choices: a change on a color picker saves the application
 * settings, and the reset button assigns three fixed colors to the pickers and then saves.
 */
#pragma warning disable IDE0028
#pragma warning disable CA1303

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace CyviMex.UI.Pages.Settings
{
    /// <summary>
    ///     Interaction logic for ColorSettings.xaml
    /// </summary>
    public partial class ColorSettings : Page
    {
        public ColorSettings()
        {
            InitializeComponent();
        }

        private void SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            CyviMex.Properties.Settings.Default.Save();
        }

        private void RadioResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Each ARGB hex string is parsed by ColorConverter into a boxed Color, which the cast
            // unboxes; a malformed string would throw here.
            colorPickerRadio.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFFF8C00");
            colorPickerInfo.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFF6A8C6");
            colorPickerSetting.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFA696C8");
            CyviMex.Properties.Settings.Default.Save();
        }
    }
}
