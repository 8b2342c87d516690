/*
 * HomeSetting carries four strings for a facility: its ID, a user ID, a password and a name.
 * HomeSettingWindow is a modal dialog that shows a given HomeSetting in four text boxes. On OK it
 * writes the edited text back into that same object and closes with DialogResult true. Because
 * HomeSetting is a class, the caller sees these changes in the instance it passed in. Cancel
 * closes with false and leaves the object as it was.
 */
using System.Windows;

namespace AiSleepView
{
    /// <summary>施設設定情報クラス</summary>
    public class HomeSetting
    {
        public string homeID { get; set; }
        public string userID { get; set; }
        public string password { get; set; }
        public string homeName { get; set; }
    }

    /// <summary>施設設定ウインドウ クラス</summary>
    public partial class HomeSettingWindow : Window
    {
        /// <summary>
        /// Holds the reference given to the constructor, which must not be null because the
        /// constructor reads its properties at once.
        /// </summary>
        public HomeSetting homeSetting { get; set; }

        /// <summary>コンストラクタ</summary>
        /// <param name="setting">設定値</param>
        public HomeSettingWindow(HomeSetting setting)
        {
            // ウインドウ初期化
            InitializeComponent();

            // 設定値保存
            homeSetting = setting;

            // 設定表示
            textBox_HomeID.Text = homeSetting.homeID;
            textBox_UserID.Text = homeSetting.userID;
            textBox_Password.Text = homeSetting.password;
            textBox_HomeName.Text = homeSetting.homeName;
        }

        #region イベント処理

        /// <summary>確定ボタンクリック イベント処理</summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // 設定取得
            if (string.IsNullOrEmpty(textBox_HomeID.Text))
            {
                // The checks run in the order ID, user, password, name, and the first empty box
                // shows a warning and returns, so nothing is saved and the window stays open. A
                // box holding only spaces passes.
                MessageBox.Show("施設IDを設定してください。", "施設設定", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrEmpty(textBox_UserID.Text))
            {
                MessageBox.Show("ユーザーIDを設定してください。", "施設設定", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrEmpty(textBox_Password.Text))
            {
                MessageBox.Show("パスワードを設定してください。", "施設設定", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrEmpty(textBox_HomeName.Text))
            {
                MessageBox.Show("施設名を設定してください。", "施設設定", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 設定値保存
            homeSetting.homeID = textBox_HomeID.Text;
            // This point is reached only when all four boxes are non-empty, so the object is never
            // left half updated.
            homeSetting.userID = textBox_UserID.Text;
            homeSetting.password = textBox_Password.Text;
            homeSetting.homeName = textBox_HomeName.Text;

            // ダイアログ終了
            DialogResult = true;
            // Setting DialogResult works only on a window opened with ShowDialog, and true tells
            // the caller to read the updated object.
            Close();
        }

        /// <summary>取消ボタンクリック イベント処理</summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ダイアログ終了
            DialogResult = false;
            // No field is written here, so the object keeps the values it had when the dialog
            // opened.
            Close();
        }
        #endregion
    }
}
