/*
 * Page whose code only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace AiSleepView
{
    /// <summary>
    /// PrintHelpPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintHelpPage : Page
    {
        public PrintHelpPage()
        {
            InitializeComponent();
        }

    }
}
