// Stand-in for Xceed.Wpf.Toolkit (Extended WPF Toolkit, not served here): only the controls and
// members the GUI uses. A watermark text box, two up-down number boxes and a colour picker.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A text box that shows Watermark while it is empty.</summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).UpdateWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            ToolTip = string.IsNullOrEmpty(Text) ? Watermark : null;
        }
    }

    /// <summary>A number box: the value is kept between Minimum and Maximum; ValueChanged reports each change.</summary>
    public class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(T?), typeof(UpDownBase<T>));

        private bool updatingText;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public UpDownBase()
        {
            TextChanged += (s, e) =>
            {
                if (updatingText) return;
                try { Value = (T)Convert.ChangeType(Text, typeof(T)); }
                catch (Exception) { }
            };
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (UpDownBase<T>)d;
            if (value == null) return null;
            T v = (T)value;
            if (box.Minimum.HasValue && v.CompareTo(box.Minimum.Value) < 0) v = box.Minimum.Value;
            if (box.Maximum.HasValue && v.CompareTo(box.Maximum.Value) > 0) v = box.Maximum.Value;
            return v;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            box.updatingText = true;
            box.Text = e.NewValue == null ? "" : e.NewValue.ToString();
            box.updatingText = false;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    public class IntegerUpDown : UpDownBase<int> { }

    public class DecimalUpDown : UpDownBase<decimal> { }

    /// <summary>A colour chosen from a list of named colours.</summary>
    public class ColorPicker : ComboBox
    {
        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public ColorPicker()
        {
            foreach (var p in typeof(Colors).GetProperties()) Items.Add(p.GetValue(null));
            SelectionChanged += (s, e) => { if (SelectedItem is Color c) SelectedColor = c; };
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.SelectedItem = e.NewValue;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
