/*
 * Dialog that edits an EventSetting in place. The constructor copies each flag into its check box.
 * OK copies the boxes back into that same object and ends with DialogResult true. Cancel ends with
 * false and leaves the object untouched. The caller therefore sees any change through its own
 * reference once the dialog closes.
 */
using System.Windows;

namespace EQCViewer
{
    /// <summary>イベント表示設定ウインドウ クラス</summary>
    public partial class EventSettingWindow : Window
    {
        /// <summary>
        /// 呼び出し元が渡したオブジェクトそのもの。確定したときだけ書き換える。
        /// </summary>
        public EventSetting eventSetting { get; set; }

        /// <summary>コンストラクタ</summary>
        /// <param name="setting">設定値</param>
        public EventSettingWindow(EventSetting setting)
        {
            // ウインドウ初期化
            InitializeComponent();

            // 設定値保存
            eventSetting = setting;

            // 設定表示
            checkBox_OutofBed.IsChecked = eventSetting.enableOutofBed;
            // The setting must not be null; a null argument fails at the first property read
            // above.
            checkBox_HROver.IsChecked = eventSetting.enableHROver;
            checkBox_HRUnder.IsChecked = eventSetting.enableHRUnder;
            checkBox_RROver.IsChecked = eventSetting.enableRROver;
            checkBox_RRUnder.IsChecked = eventSetting.enableRRUnder;
            checkBox_SystemError.IsChecked = eventSetting.enableSystemError;
            checkBox_Motion.IsChecked = eventSetting.enableMotion;
        }

        #region イベント処理

        /// <summary>確定ボタンクリック イベント処理</summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // 設定値保存
            eventSetting.enableOutofBed = checkBox_OutofBed.IsChecked == true;
            // IsChecked is a nullable bool, and comparing it with true turns an indeterminate
            // (null) box into false.
            eventSetting.enableHROver = checkBox_HROver.IsChecked == true;
            eventSetting.enableHRUnder = checkBox_HRUnder.IsChecked == true;
            eventSetting.enableRROver = checkBox_RROver.IsChecked == true;
            eventSetting.enableRRUnder = checkBox_RRUnder.IsChecked == true;
            eventSetting.enableSystemError = checkBox_SystemError.IsChecked == true;
            eventSetting.enableMotion = checkBox_Motion.IsChecked == true;

            // ダイアログ終了
            DialogResult = true;
            Close();
        }

        /// <summary>取消ボタンクリック イベント処理</summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ダイアログ終了(設定値は変更しない)
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
