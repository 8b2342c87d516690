// Stand-in for the MahApps.Metro package (not served by the NuGet registry here):
// only the ProgressRing that CameraWindow uses, a plain control with IsActive.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// 処理中表示。IsActive の間だけ「処理中...」の文字を出す。
    /// </summary>
    public class ProgressRing : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing),
                new PropertyMetadata(false, (d, e) => ((ProgressRing)d).Content = (bool)e.NewValue ? "処理中..." : null));

        public ProgressRing()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Foreground = System.Windows.Media.Brushes.White;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
