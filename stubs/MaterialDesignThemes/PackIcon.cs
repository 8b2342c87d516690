// Stand-in for the MaterialDesignThemes package (not served by the NuGet registry here):
// PackIcon with Kind, and the kinds CameraWindow names. It shows the kind's name, not an icon.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Play,
        Pause,
        Stop,
        VolumeOff,
        VolumeLow,
        VolumeHigh,
        Fullscreen,
        FullscreenExit,
        Refresh,
        Settings
    }

    /// <summary>
    /// アイコンの代わりに種類名を表示する。
    /// </summary>
    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(PackIconKind.Play, (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIcon()
        {
            Content = Kind.ToString();
            FontSize = 9;
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
