// Stand-in for Extended.Wpf.Toolkit's ColorPicker: the NuGet registry here does not serve that package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public ColorPicker()
        {
            MinHeight = 22;
        }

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

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? newColor = (Color?)e.NewValue;
            picker.Background = newColor.HasValue ? new SolidColorBrush(newColor.Value) : null;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, newColor, SelectedColorChangedEvent));
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Unlike the toolkit's picker, which opens its own drop-down palette, this stub shows
            // the Windows Forms color dialog and reads back only R, G and B, so a chosen color
            // always comes out fully opaque.
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.FullOpen = true;
                if (SelectedColor.HasValue)
                {
                    dialog.Color = System.Drawing.Color.FromArgb(SelectedColor.Value.R, SelectedColor.Value.G, SelectedColor.Value.B);
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedColor = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }
}
