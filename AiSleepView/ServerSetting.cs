/*
 * ServerSetting carries one server host name. ServerSettingWindow edits it in a modal dialog,
 * using the same pattern as the facility dialog. The constructor shows the current host. OK writes
 * a non-empty host back into the caller's object and closes with true, and Cancel closes with
 * false without writing.
 */
using System.Windows;

namespace AiSleepView
{
    /// <summary>サーバー設定情報クラス</summary>
    public class ServerSetting
    {
        public string serverHost { get; set; }
    }

    /// <summary>サーバー設定ウインドウ クラス</summary>
    public partial class ServerSettingWindow : Window
    {
        /// <summary>
        /// Holds the same instance the caller passed in, so a change made on OK is visible to the
        /// caller after ShowDialog returns.
        /// </summary>
        public ServerSetting serverSetting { get; set; }

        /// <summary>コンストラクタ</summary>
        /// <param name="setting">設定値</param>
        public ServerSettingWindow(ServerSetting setting)
        {
            // ウインドウ初期化
            InitializeComponent();

            // 設定値保存
            serverSetting = setting;

            // 設定表示
            textBox_ServerHost.Text = serverSetting.serverHost;
       }

        #region イベント処理

        /// <summary>確定ボタンクリック イベント処理</summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // 設定取得
            if (string.IsNullOrEmpty(textBox_ServerHost.Text))
            {
                // Only an empty box is rejected; any other text, spaces included, is accepted as
                // the host without further checks.
                MessageBox.Show("サーバーホスト名を設定してください。", "サーバー設定", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 設定値保存
            serverSetting.serverHost = textBox_ServerHost.Text;

            // ダイアログ終了
            DialogResult = true;
            // DialogResult true lets the caller tell that the host was saved.
            Close();
        }

        /// <summary>取消ボタンクリック イベント処理</summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ダイアログ終了
            DialogResult = false;
            // The host is not touched here, so the caller's object keeps its earlier value.
            Close();
        }
        #endregion
    }
}
