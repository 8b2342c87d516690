/*
 * Window that navigates its frame to a new DetailsPage once the frame has loaded, and closes
 * itself when the back button is clicked.
 */
using AiSleepView.Common;
using System.Windows;
using System.Windows.Controls;

namespace AiSleepView
{
    /// <summary>
    /// DetailsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailsWindow : Window
    {

        public DetailsWindow()
        {
            InitializeComponent();
        }

        private void mainFrame_Loaded(object sender, RoutedEventArgs e)
        {
            DetailsPage detailsPage = new DetailsPage();
            mainFrame.NavigationService.Navigate(detailsPage);
        }

        /// <summary>戻るボタン: ウインドウを閉じる</summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
