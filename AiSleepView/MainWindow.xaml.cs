/*
 * Runs the main monitoring window. On construction it reads connection and facility settings from
 * an INI file under the local application data folder, builds the JSON query URLs and polls the
 * server on a timer, rebuilding one clickable tile per monitored person from each response. A
 * tile's name has the form box_<index>, and that index is the only link between the UI and the
 * _box_list array, so every handler that parses a tile name depends on the latest successful poll.
 * Clicking a tile fills the detail tab and fetches fourteen days of reports, which are drawn as
 * one-pixel colour columns on per-day canvases. The report, print and detail buttons pass their
 * inputs to dialog windows through Application.Current.Properties, and the settings dialogs write
 * to the INI file and then restart the process. A separate viewer executable is started with
 * account and camera arguments, and every process with its name is ended when the window closes.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AiSleepView.Common;
using Newtonsoft.Json;

namespace AiSleepView
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared NLog logger for request, account and viewer-launch problems; every call in this
        /// class writes at Error level.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Counts consecutive failed polls in setBoxDataList; a message box appears only when it
        /// equals 6, and then it resets to 0, as it also does on any successful poll. Because it
        /// starts at 6, the first failure after launch shows a message at once; after that, six
        /// silent failures (0→1 … 5→6) pass before the next message.
        /// </summary>
        static int retry_count = 6;

        /// <summary>
        /// user32 call that marks the process DPI aware; the constructor calls it once, right after
        /// the XAML is loaded.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        [DllImport("user32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public enum DeviceCap : int
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
        }

        /// <summary>
        /// Polling timer that calls setBoxDataList. It stays null when the constructor returns
        /// early or the first poll returns false, so the settings handlers check for null before
        /// stopping or restarting it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Refreshes the date/time label every second; it is only created when the constructor gets
        /// past both settings checks.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer clockTimer;

        /// <summary>
        /// Tile size and spacing in pixels. The inner controls are sized to fit: name boxes are 120
        /// wide plus a 5 margin (125 ≤ 130), the pulse and breath boxes at 60 each plus 5 share one
        /// row, and the rows stack to 5+20+20+20+80 = 145 ≤ 150.
        /// </summary>
        private const int BOX_WIDTH = 130;
        private const int BOX_HEIGHT = 150;
        private const int BOX_MARGIN_LEFT = 5;
        private const int BOX_MARGIN_TOP = 5;
        /// <summary>
        /// Hex colour strings that the constructor turns into the three brushes below: the
        /// selection highlight, the background for server status 5, and the background for status 6
        /// or for both vitals reading "0".
        /// </summary>
        private const string BOX_SELECT_COLOR = "#FFFF5A";
        private const string OUT_OF_BED_COLOR = "#F9A807";
        private const string HRRR_ZERO_BRUSH_COLOR = "#00FFFF";

        //選択表示色
        private SolidColorBrush BOX_SELECT_BRUSH = new SolidColorBrush();
        //離床表示色
        private SolidColorBrush OUT_OF_BED_BRUSH = new SolidColorBrush();
        //心拍呼吸ゼロ表示色
        private SolidColorBrush HRRR_ZERO_BRUSH = new SolidColorBrush();
        //選択ボックス名称
        private string _selectBoxName = "";
        //最後に選択したボックスの背景色
        private Brush _selectBoxColor;
        //ボックスデータリスト
        private BoxData[] _box_list;
        //静止画表示画像ファイル名
        private string[] SLEEP_STATUS_IMAGE_FILE = { "sv_status_green", "sv_status_lightblue", "sv_status_lightblue", "sv_status_blue",
                                              "sv_status_yellow", "sv_status_red", "sv_status_gray", "sv_status_pe", "sv_status_unknown", "sv_status_get_up", "sv_status_deepgreen"};
        /// <summary>
        /// Column colours for the two-week graph, indexed by the result of getSleepType, so there
        /// must be exactly seven entries (indexes 0 to 6). The image-name array above is indexed by
        /// the tile status instead: the server's SLEEP_STATUS, or 6 when the person is out of bed,
        /// which selects sv_status_gray.
        /// </summary>
        private string[] SLEEP_STATUS_COLOR_CODE = { "#3949AB", "#1E88E5", "#AB47BC", "#1976D2",
                                              "#4CAF50", "#DDDDDD", "#AAAAAA"};
        //詳細情報表示対象のユーザ番号
        private string select_user_no = "";
        //詳細情報表示状態
        private bool isClickBoxDetail = false;
        //睡眠詳細画面表示日付情報
        private string[] detailsDay = new string[14];
        //サーバホスト
        private string _server_host = "";
        //施設ID
        private string _home_id = "";
        //施設認証ID
        private string _user_login = "";
        /// <summary>
        /// The login, password and facility ID are appended as query parameters to every web API
        /// URL built in this class.
        /// </summary>
        private string _user_pass = "";
        private string _home_name = "";
        /// <summary>
        /// Address opened by the management menu item. The constructor reads it from the INI file
        /// and then rebuilds it from the scheme and host once both settings checks pass, so the INI
        /// value survives only if the constructor returns early.
        /// </summary>
        private string _manage_url = "";
        //詳細モニタID
        private string detailsID = "";

        //送信Web接続スキーム
        private string _webapi_scheme = "https";

        /// <summary>
        /// Full path of EQCViewer.exe, resolved in the constructor. Its file name without extension
        /// is also the process name used to detect and end running viewer instances.
        /// </summary>
        private string _eqcViewerPath = "";

        /// <summary>
        /// Facility ID, login, password and name as loaded at startup; it is passed to the facility
        /// settings dialog and replaced by that dialog's result.
        /// </summary>
        private HomeSetting _homeSetting = null;

        /// <summary>
        /// INI store opened in the constructor; it is read only at startup and written only by the
        /// two settings menu handlers.
        /// </summary>
        private IniFile ini;

        /// <summary>
        /// Holds the server host for the server settings dialog; the requests themselves use
        /// _server_host, which is read only at startup.
        /// </summary>
        private ServerSetting _serverSetting;

        /// <summary>
        /// Viewer account from the server; getEQCUser blanks it before each request and replaces
        /// the whole object on success.
        /// </summary>
        private EQCUserData _eqcUserData = new EQCUserData();

        public MainWindow()
        {
            InitializeComponent();
            // Called after InitializeComponent and before any tile is built, so every layout below
            // is measured in DPI-aware pixels.
            SetProcessDPIAware();
            // The brushes are parsed once here and shared by every tile on every poll.
            BOX_SELECT_BRUSH = (SolidColorBrush)new BrushConverter().ConvertFrom(BOX_SELECT_COLOR);
            OUT_OF_BED_BRUSH = (SolidColorBrush)new BrushConverter().ConvertFrom(OUT_OF_BED_COLOR);
            HRRR_ZERO_BRUSH = (SolidColorBrush)new BrushConverter().ConvertFrom(HRRR_ZERO_BRUSH_COLOR);

            // The settings live in a fixed subfolder of the user's local application data. The
            // folder is created first so it exists before the INI file at that path is used.
            string filepath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"CS1000View\CS1000View.ini");
            string filedir = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(filedir))
            {
                Directory.CreateDirectory(filedir);
            }
            ini = new IniFile(filepath);

            // Each read supplies a fallback as its third argument. HOME_ID, USER_ID and USER_PW
            // fall back to empty strings, which triggers the facility prompt below on a first run.
            _server_host = ini.GetValue("SETTING", "SERVER_HOST", "sleep.service.example");
            _home_id = ini.GetValue("SETTING", "HOME_ID", "");
            _user_login = ini.GetValue("SETTING", "USER_ID", "");
            _user_pass = ini.GetValue("SETTING", "USER_PW", "");
            _home_name = ini.GetValue("SETTING", "HOME_NAME", "");
            _manage_url = ini.GetValue("SETTING", "MANAGE_URL", "https://sleep.service.example/sleep_monitor/home_monitor/");
            // Any USE_HTTPS value other than "true" in some letter case, for example "False" or
            // "0", switches every request URL to plain http.
            if(ini.GetValue("SETTING","USE_HTTPS","True").ToUpper() == "TRUE")
            {
                _webapi_scheme = "https";
            }
            else
            {
                _webapi_scheme = "http";
            }

            _homeSetting = new HomeSetting();
            _homeSetting.homeID = _home_id;
            _homeSetting.userID = _user_login;
            _homeSetting.password = _user_pass;
            _homeSetting.homeName = _home_name;            

            _serverSetting = new ServerSetting();
            _serverSetting.serverHost = _server_host;

            // Returning here leaves both timers null and _box_list unset. The window then opens
            // with no tiles and no clock until the facility dialog saves settings and restarts the
            // process.
            if (string.IsNullOrEmpty(_homeSetting.homeID) || string.IsNullOrEmpty(_homeSetting.userID) || string.IsNullOrEmpty(_homeSetting.password))
            {
                MessageBox.Show("施設情報の設定が必要です。\n\n" +
                                "メニュー" +"  ＞  "+ "[オプション]" +"  ＞  "+ "[施設設定]\n" +"から施設情報を設定してください。", 
                                "CS1000View", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Same early return for the host. It only triggers when the INI entry holds an empty
            // value.
            if (string.IsNullOrEmpty(_serverSetting.serverHost))
            {
                MessageBox.Show("サーバー情報の設定が必要です。\n\n" +
                                "メニュー  ＞  [オプション]  ＞  [サーバー設定]\n" + "からサーバー情報を設定してください。",
                                "CS1000View", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            _manage_url = _webapi_scheme + "://" + _server_host + "/sleep_monitor/home_monitor/";

            // Polling interval in whole seconds; a non-numeric INI value makes int.Parse throw
            // during construction.
            int intervalTime = int.Parse(ini.GetValue("SETTING", "INTERVAL_TIME", "5"));

            // The viewer is looked for next to the install folder, not inside it. For an assembly
            // in C:\A\B\app.exe, defaultPath is C:\A and the viewer path is
            // C:\A\EQCViewer\EQCViewer.exe.
            string defaultPath = System.IO.Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString();
            _eqcViewerPath = System.IO.Path.Combine(defaultPath, @"EQCViewer\EQCViewer.exe");

            // Fills the clock label immediately, so it is not blank until the first tick. The
            // format has no seconds, so the label only changes once a minute even though it is
            // refreshed every second.
            DateTime dtt = DateTime.Now;
            string dtstr = dtt.ToString("MM月dd日(ddd) HH時mm分");
            lbDateTime.Content = dtstr;

            // The first poll runs synchronously on the UI thread. The polling timer is created
            // only when that poll does not return false, which happens only on a 401 login
            // failure; network and other server errors still start polling.
            if (setBoxDataList())
            {
                dispatcherTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, intervalTime, 0);
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // タイマースタート
                dispatcherTimer.Start();
            }
            // The clock is started independently of the polling result, so it runs even after a
            // login failure.
            clockTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
            clockTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            clockTimer.Tick += new EventHandler(clockTimer_Tick);
            // タイマースタート
            clockTimer.Start();
            // The window title is the facility name from the INI file.
            this.Title = _home_name;
        }

        //タイマー定期処理（設定間隔）
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The return value is ignored here, so a 401 on a later poll shows the login message
            // but does not stop the timer.
            setBoxDataList();
        }

        //タイマー1秒処理
        private void clockTimer_Tick(object sender, EventArgs e)
        {
            DateTime dtt = DateTime.Now;
            string dtstr = dtt.ToString("MM月dd日(ddd) HH時mm分");
            lbDateTime.Content = dtstr;
        }

        /// <summary>
        /// 利用者２週間睡眠状況グラフ表示
        /// </summary>
        /// <param name="userNo">利用者No.</param>
        /// 
        private void showSleepTwoWeekGraph(string userNo)
        {
            //グラフ描画エリア削除
            box_sleep_1.Children.Clear();
            box_sleep_2.Children.Clear();
            box_sleep_3.Children.Clear();
            box_sleep_4.Children.Clear();
            box_sleep_5.Children.Clear();
            box_sleep_6.Children.Clear();
            box_sleep_7.Children.Clear();
            box_sleep_8.Children.Clear();
            box_sleep_9.Children.Clear();
            box_sleep_10.Children.Clear();
            box_sleep_11.Children.Clear();
            box_sleep_12.Children.Clear();
            box_sleep_13.Children.Clear();
            box_sleep_14.Children.Clear();

            //本日日付取得
            DateTime dt = DateTime.Now;

            // Dates run newest first: offset i = 0 is today and i = 13 is thirteen days ago, so
            // on-screen slot 1 is today.
            string selectDates = string.Empty;

            //過去２週間の日付を取得（カンマ区切りに編集）
            for (int i = 0; i < 14; i++)
            {
                //日付を一つ過去にずらす
                var span = new TimeSpan(i, 0, 0, 0);
                // Subtracting whole days keeps the time of day; only the date part is formatted.
                var newDt = dt - span;
                string dateString = newDt.ToString("yyyy-MM-dd");

                // Each date is wrapped in single quotes and followed by a comma. For three days
                // the result after trimming would be 'D0','D1','D2', and it is placed unencoded in
                // the date parameter.
                selectDates = selectDates + "'" + dateString + "',";
            }
            // Removes only the final comma, leaving the quoted list intact.
            selectDates = selectDates.TrimEnd(',');

            //レポートデータ取得アクセスURL
            string webapi_address = _webapi_scheme + "://" + _server_host + "/sleep_monitor/home_monitor/json.php?q=" + "reports" + "&type=" + "report" +
                                    "&home_id=" + _home_id + "&user_login=" + _user_login + "&user_pass=" + _user_pass +
                                    "&user_no=" + userNo + "&date=" + selectDates;

            //レポートデータ取得アクセスHTTP GET
            string dataString = getHttpServerData(webapi_address);

            // A second pass over the same fourteen offsets fills the on-screen slots. Control
            // names are a prefix plus i + 1, so the XAML must define lb_sleepDay_, box_sleep_,
            // lb_sleepTime_, img_sleepQ_, img_fluctuationR_ and bt_Details_ numbered 1 to 14; if a
            // name is missing, FindName yields null and the assignment after it throws.
            for (int i = 0; i < 14; i++)
            {
                //日付を一つ過去にずらす
                var span = new TimeSpan(i, 0, 0, 0);
                var newDt = dt - span;

                //日付文字列に変換
                string dateString = newDt.ToString("MM月/dd日(ddd)");
                string detailDateString = newDt.ToString("yyyy-MM-dd");

                // detailsDay[i] keeps the yyyy-MM-dd date of slot i + 1; bt_Details_Click reads it
                // back with its slot number minus one.
                detailsDay[i] = detailDateString;

                string labelName = "lb_sleepDay_" + (i + 1).ToString();
                Label label = (System.Windows.Controls.Label)(FindName(labelName));
                label.Content = dateString;

                string canvasName = "box_sleep_" + (i + 1).ToString();
                Canvas canvas = (Canvas)FindName(canvasName);

                string totalTimeLabelName = "lb_sleepTime_" + (i + 1).ToString();
                Label totalTimeLabel = (System.Windows.Controls.Label)(FindName(totalTimeLabelName));
                // Each slot's total, icons and details button are reset before the lookup, so a
                // day without server data shows up blank with a disabled button.
                totalTimeLabel.Content = "";

                string qualityImgName = "img_sleepQ_" + (i + 1).ToString();
                System.Windows.Controls.Image qualityImg = (System.Windows.Controls.Image)(FindName(qualityImgName));
                qualityImg.Source = null;

                string fluctuationImgName = "img_fluctuationR_" + (i + 1).ToString();
                System.Windows.Controls.Image fluctuationImg = (System.Windows.Controls.Image)(FindName(fluctuationImgName));
                fluctuationImg.Source = null;

                string detailBtnName = "bt_Details_" + (i + 1).ToString();
                Button detailBtn = (Button)FindName(detailBtnName);
                detailBtn.IsEnabled = false;

                //取得した着床状況JSONデータを日付データに分解
                JsonReports input = JsonConvert.DeserializeObject<JsonReports>(dataString);
                // A failed request returns an empty string, which deserializes to null and leaves
                // all fourteen slots in their reset state.
                if (input != null)
                {
                    int code = int.Parse(input.code);

                    if(code == 200)
                    {
                        // Linear search by exact date string. When nothing matches, targetIndex
                        // ends equal to the entry count, which is the "not found" signal tested
                        // below.
                        int targetIndex = 0;
                        for (targetIndex = 0; targetIndex < input.data.Count(); targetIndex++)
                        {
                            if (input.data[targetIndex].DATE == detailDateString)
                            {
                                break;
                            }
                        }
                        //要求日付のデータがあれば表示
                        if(targetIndex != input.data.Count())
                        {
                            // Quality bands: 51 and above shows Status_No1, 26–50 shows
                            // Status_No2, and every value of 25 or below, negatives included,
                            // shows Status_No8. For example, 30 gives Status_No2 and 20 gives
                            // Status_No8.
                            if (input.data[targetIndex].SLEEP_QUALITY != null)
                            {
                                int quality = int.Parse(input.data[targetIndex].SLEEP_QUALITY);
                                string qualityImgSource = "";

                                if (quality >= 51)
                                {
                                    qualityImgSource = "Resources/Status_No1.png";
                                }
                                else if(quality >= 26 && quality <= 50)
                                {
                                    qualityImgSource = "Resources/Status_No2.png";
                                }
                                else if(quality >= 16 && quality <= 25)
                                {
                                    qualityImgSource = "Resources/Status_No8.png";
                                }
                                else if(quality >= 6 && quality <= 15)
                                {
                                    qualityImgSource = "Resources/Status_No8.png";
                                }
                                else if(quality <= 5)
                                {
                                    qualityImgSource  = "Resources/Status_No8.png";
                                }

                                // 外部リソースの読み込み
                                BitmapImage iQualityImg = new BitmapImage();
                                iQualityImg.BeginInit();
                                iQualityImg.UriSource = new Uri(qualityImgSource, UriKind.Relative);
                                iQualityImg.EndInit();

                                //画像を設定
                                qualityImg.Source = iQualityImg;
                            }

                            // Fluctuation bands: 0.8 to 1.0 inclusive shows Status_No1, and
                            // anything above 1.0 or below 0.8 shows Status_No8. For example, 0.75
                            // takes the 0.7–0.8 branch and still gets Status_No8.
                            if (input.data[targetIndex].FLUCTUATION != null)
                            {
                                double fluctuation = double.Parse(input.data[targetIndex].FLUCTUATION);
                                string fluctuationImgSource = "";

                                if (fluctuation > 1.0)
                                {
                                    fluctuationImgSource = "Resources/Status_No8.png";
                                }
                                else if (fluctuation >= 0.8 && fluctuation <= 1.0)
                                {
                                    fluctuationImgSource = "Resources/Status_No1.png";
                                }
                                else if (fluctuation >= 0.7 && fluctuation < 0.8)
                                {
                                    fluctuationImgSource = "Resources/Status_No8.png";
                                }
                                else if (fluctuation < 0.7)
                                {
                                    fluctuationImgSource = "Resources/Status_No8.png";
                                }

                                // 外部リソースの読み込み
                                BitmapImage iFluctuationImg = new BitmapImage();
                                iFluctuationImg.BeginInit();
                                iFluctuationImg.UriSource = new Uri(fluctuationImgSource, UriKind.Relative);
                                iFluctuationImg.EndInit();

                                //画像を設定
                                fluctuationImg.Source = iFluctuationImg;
                            }

                            //睡眠状態データを抽出
                            string[] sleep_data = input.data[targetIndex].DATA.Split(',');

                            //データを折れ線グラフ描画Indexで分割
                            int stride = (int)(sleep_data.Length / canvas.Width);
                            // stride is how many samples each pixel column summarizes. With 1440
                            // samples on a 240-wide canvas it is 6; with fewer samples than
                            // pixels, integer division gives 0, which is raised to 1 so each
                            // sample gets its own column and the right side stays empty.
                            if (stride == 0) { stride = 1; }

                            // cpIndex walks through the samples. The loop stops at the canvas
                            // width or when a full stride no longer fits, so leftover samples are
                            // not drawn: 1440 samples on a 250-wide canvas give stride 5 and leave
                            // 190 unused.
                            int cpIndex = 0;
                            for (int j = 0; j < canvas.Width && cpIndex + stride <= sleep_data.Length; j++)
                            {
                                System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                                line.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 176, 240));


                                // Copies one stride of samples and lets getSleepType pick the
                                // majority state, whose index selects the colour from
                                // SLEEP_STATUS_COLOR_CODE.
                                string[] arrSleepType = new string[stride];
                                Array.Copy(sleep_data, cpIndex, arrSleepType, 0, stride);

                                int sleepTypeIndex = getSleepType(arrSleepType);
                                cpIndex += stride;

                                string colorCode = SLEEP_STATUS_COLOR_CODE[sleepTypeIndex];
                                SolidColorBrush scBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);
                                line.Stroke = scBrush;

                                // Each column is a vertical line at x = j from y = 1 to the canvas
                                // height. Pixel snapping and aliased edges keep it exactly one
                                // device pixel wide, without blending into its neighbours.
                                line.X1 = j;
                                line.Y1 = 1;
                                line.X2 = j;
                                line.Y2 = canvas.Height;

                                line.SnapsToDevicePixels = true;
                                // 細線でアンチエイリアス無効。縦線や横線は、基本的にUseLayoutRoundingとともに指定する。
                                line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

                                line.StrokeThickness = 1;
                                canvas.Children.Add(line);
                            }

                            //詳細ボタンの活性化
                            detailBtn.IsEnabled = true;

                            //合計睡眠時間、離床時間算出
                            int sleepTotalTime = 0;
                            int outofBedCount = 0;
                            // Adds the minutes asleep and out-of-bed episodes that getSleepTime
                            // counts in this day's samples to the server's own SLEEP_TIME and
                            // OUT_BED values below.
                            getSleepTime(sleep_data, ref sleepTotalTime, ref outofBedCount);

                            //合計睡眠時間
                            int sleep_total_hour = 0;
                            int sleep_total_minute = 0;
                            // Treated as minutes, matching getSleepTime's sixty-samples-per-hour
                            // windows. For example, SLEEP_TIME 300 plus 125 counted samples gives
                            // 425, shown as 07:05.
                            int sleep_time = int.Parse(input.data[targetIndex].SLEEP_TIME) + sleepTotalTime;
                            // Under 60 the whole value is minutes, so 45 shows as 00:45.
                            if (sleep_time >= 60)
                            {
                                sleep_total_hour = sleep_time / 60;
                                sleep_total_minute = sleep_time - (sleep_total_hour * 60);
                            }
                            else
                            {
                                sleep_total_minute = sleep_time;
                            }
                            // The out-of-bed total goes in parentheses after the time; OUT_BED 2
                            // plus 1 counted episode gives 07:05(3).
                            int outofbed_count = int.Parse(input.data[targetIndex].OUT_BED) + outofBedCount;

                            //合計睡眠時間ラベル表示
                            totalTimeLabel.Content = string.Format("{0:D2}", sleep_total_hour) + ":"
                                                + string.Format("{0:D2}", sleep_total_minute) + "(" + outofbed_count + ")";
                        }
                    }
                }
            }
         }

        /// <summary>
        /// 睡眠状態点数から最も多い状態を切り分ける。同一数のときは睡眠状態が後の物を取得
        /// </summary>
        /// <param name="arrtype">睡眠状態記録</param>
        /// <returns>睡眠状態記録点数</returns>
        private int getSleepType(string[] arrtype)
        {
            // count[k] tallies samples equal to the string k + 1. Any other value, such as an
            // empty string from a stray comma, is ignored.
            int[] count = new int[7];
            // Set by any value from 1 to 6; samples of value 7 alone leave it false.
            bool measured = false;

            for (int i = 0; i < arrtype.Length; i++)
            {
                if (arrtype[i].Equals("1"))
                {
                    count[0]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("2"))
                {
                    count[1]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("3"))
                {
                    count[2]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("4"))
                {
                    count[3]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("5"))
                {
                    count[4]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("6"))
                {
                    count[5]++;
                    measured = true;
                }
                else
                if (arrtype[i].Equals("7"))
                {
                    count[6]++;
                }
            }
            // When any measured state is present, value-7 samples are dropped so they cannot win
            // the column. For example, {"7","7","3"} leaves count[2] = 1 and everything else 0, so
            // 2 is returned.
            if (measured)
            {
                count[6] = 0;
            }

            // IndexOf returns the first index that holds the maximum, so ties go to the lower
            // index: two "1" and two "4" samples return 0. When no sample matched at all, every
            // count is 0 and the result is also 0.
            int max = count.Max();
            return count.ToList().IndexOf(max);
        }

        /// <summary>
        /// 睡眠記録から夜間睡眠時間、離床総回数を算出
        /// </summary>
        /// <param name="arrSleepData">睡眠記録</param>
        /// <param name="sleep_time">夜間睡眠時間</param>
        /// <param name="outofbed">離床総回数</param>
        private void getSleepTime(string[] arrSleepData, ref int sleep_time, ref int outofbed)
        {
            // Samples are treated as one per minute. The first loop covers indexes 0–419 (the
            // first seven hours) and the second starts at 1140 (hour 19), so indexes 420–1139 are
            // never counted, and an array shorter than 1141 entries adds nothing in the second
            // loop.
            int sleepCount = 0;
            int outofBedCount = 0;
            // Collapses each consecutive run of "6" into one episode, so "6,6,2,6" counts 2. The
            // flag carries over from the first loop into the second, so a "6" at index 419
            // followed by a "6" at index 1140 counts once.
            bool isOutofBed = false;

            //先頭から7時間分の睡眠データを解析
            for (int i = 0; i < 7 * 60 && i < arrSleepData.Length; i++)
            {
                // Values 1–4 add a sleep minute; 5 and 7 only end an out-of-bed run; any other
                // value leaves both counters and the flag unchanged.
                switch (arrSleepData[i])
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        sleepCount++;
                        isOutofBed = false;
                        break;
                    case "5":
                        isOutofBed = false;
                        break;
                    case "6":
                        if (!isOutofBed)
                        {
                            isOutofBed = true;
                            outofBedCount++;
                        }
                        break;
                    case "7":
                        isOutofBed = false;
                        break;
                }
            }

            //19時間目以降の睡眠データを解析
            for (int i = 19 * 60; i < arrSleepData.Length; i++)
            {
                // Same classification as the first loop, applied to the evening window up to the
                // end of the data.
                switch (arrSleepData[i])
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        sleepCount++;
                        isOutofBed = false;
                        break;
                    case "5":
                        isOutofBed = false;
                        break;
                    case "6":
                        if (!isOutofBed)
                        {
                            isOutofBed = true;
                            outofBedCount++;
                        }
                        break;
                    case "7":
                        isOutofBed = false;
                        break;
                }
            }
            // The ref arguments are overwritten, not added to; the caller passes zeros and adds
            // the server totals itself.
            sleep_time = sleepCount;
            outofbed = outofBedCount;
        }

        /// <summary>
        /// 詳細ボタン選択時処理
        /// </summary>
        /// <param name="id">選択したボックスのDIV ID</param>
        private void getBoxDetailData(string id)
        {

            // id is a tile name such as box_3. The part after the underscore indexes _box_list
            // from the latest poll, so that index must still be inside the current array.
            string[] strlist = id.Split('_');
            if (strlist.Length > 1)
            {
                int index = int.Parse(strlist[1]);
                BoxData boxDetails = _box_list[index];

                // ルーム名をセット
                detailsID = "box_" + boxDetails.USER_NO;    // 重複しない
                // The labels set here, together with detailsID (box_<USER_NO>, keyed by user
                // number rather than tile position), are what bt_Details_Click reads later to
                // build its DetailsData.
                lbRoomName.Content = boxDetails.ROOM_NAME;
                lbUserName.Content = boxDetails.USER_NAME;

                int status;
                // 心拍数、離床状況
                if (int.Parse(boxDetails.OUT_OF_BED) == 1)
                {
                    // An out-of-bed flag of 1 replaces the server sleep state with 6 (the gray
                    // image) and shows "-" for both vitals. Any other flag uses SLEEP_STATUS
                    // directly as an index into the image-name array, which has entries 0 to 10.
                    status = 6;
                    lbPulse.Content = "-";
                    lbBreathe.Content = "-";
                }
                else
                {
                    status = int.Parse(boxDetails.SLEEP_STATUS);
                    lbPulse.Content = boxDetails.PULSE_COUNT;
                    lbBreathe.Content = boxDetails.BREATHE_COUNT;
                }

                // 静止画
                string imageFile = "Resources/" + SLEEP_STATUS_IMAGE_FILE[status] + ".png";
                // 外部リソースの読み込み
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(imageFile, UriKind.Relative);
                image.EndInit();

                imgRoomStatus.Source = image;

                // 詳細情報を作成する
                if (select_user_no != boxDetails.USER_NO)
                {
                    // Remembering the user number lets each poll in setBoxDataList refresh this
                    // panel's pulse, breath and icon for the same person.
                    select_user_no = boxDetails.USER_NO;
                }

                // ２週間状況を表示
                showSleepTwoWeekGraph(boxDetails.USER_NO);
            }
        }


        /// <summary>
        /// ボックスデータリスト作成
        /// </summary>
        private bool setBoxDataList()
        {

            // Fetches the tile list. The method returns false only when the JSON code is 401;
            // success, other codes and failed requests all return true, and the constructor relies
            // on this to decide whether to start polling.
            string webapi_address = _webapi_scheme+"://"+_server_host+"/sleep_monitor/home_monitor/json.php?q=" + "pc" + "&type=" + "list" + 
                                    "&home_id=" + _home_id + "&user_login=" + _user_login + "&user_pass=" + _user_pass;

            string dataString = getHttpServerData(webapi_address);

            //取得したJSONデータを変換する
            JsonBoxList input = JsonConvert.DeserializeObject<JsonBoxList>(dataString);
            // A failed request gives an empty string, which deserializes to null and takes the
            // connection-error branch at the end.
            if (input != null)
            {

                // The status is the code field inside the JSON body, not the transport status;
                // int.Parse throws if it is not numeric.
                int code = int.Parse(input.code);
                if (code == 200)
                {
                    //ボックスのリストを消去
                    wp_boxlist.Children.Clear();

                    // The array is replaced as a whole. Tile names box_0, box_1 … are positions in
                    // this new array, and every click and video handler indexes by them.
                    _box_list = input.data;

                    for (int listId = 0; listId < _box_list.Length; listId++)
                    {
                        WrapPanel wp = new WrapPanel();
                        wp.Margin = new Thickness(BOX_MARGIN_LEFT, BOX_MARGIN_TOP, 0, 0);

                        BoxData boxData = _box_list[listId];

                        // コントロールのName属性にセット
                        string boxName = "box_" + listId.ToString();
                        string roomName = boxData.ROOM_NAME;
                        string userNo = boxData.USER_NO;
                        string userName = boxData.USER_NAME;
                        string pulseCount = boxData.PULSE_COUNT;
                        string breathCount = boxData.BREATHE_COUNT;

                        int status;
                        if (int.Parse(boxData.OUT_OF_BED) == 1)
                        {
                            // Same rule as the detail view: flag 1 forces status 6 and "-" vitals,
                            // so the tile shows the gray image.
                            status = 6;
                            pulseCount = "-";
                            breathCount = "-";
                        }
                        else
                        {
                            status = int.Parse(boxData.SLEEP_STATUS);
                        }

                        string imageFile = "Resources/" + SLEEP_STATUS_IMAGE_FILE[status] + ".png";

                        // Borderless, centred TextBoxes stacked inside the tile's WrapPanel. The
                        // room and user names each take a full row, and the pulse and breath boxes
                        // share the next one.
                        TextBox roomNameLabel = new TextBox();
                        roomNameLabel.Text = roomName;
                        roomNameLabel.Width = 120;
                        roomNameLabel.Height = 20;
                        roomNameLabel.Margin = new Thickness(5, 5, 0, 0);
                        roomNameLabel.TextAlignment = TextAlignment.Center;
                        roomNameLabel.FontSize = 18;
                        roomNameLabel.BorderThickness = new Thickness(0);
                        roomNameLabel.Background = Brushes.LightGreen;

                        TextBox userNameLabel = new TextBox();
                        userNameLabel.Text = userName;
                        userNameLabel.Width = 120;
                        userNameLabel.Height = 20;
                        userNameLabel.Margin = new Thickness(5, 0, 0, 0);
                        userNameLabel.TextAlignment = TextAlignment.Center;
                        userNameLabel.FontSize = 18;
                        userNameLabel.BorderThickness = new Thickness(0);
                        userNameLabel.Background = Brushes.LightGreen;

                        TextBox pulseLabel = new TextBox();
                        pulseLabel.Text = pulseCount;
                        pulseLabel.Width = 60;
                        pulseLabel.Height = 20;
                        pulseLabel.Margin = new Thickness(5, 0, 0, 0);
                        pulseLabel.TextAlignment = TextAlignment.Center;
                        pulseLabel.FontSize = 18;
                        pulseLabel.BorderThickness = new Thickness(0);
                        pulseLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF6600"));
                        pulseLabel.Background = Brushes.LightGreen;

                        TextBox breatheLabel = new TextBox();
                        breatheLabel.Text = breathCount;
                        breatheLabel.Width = 60;
                        breatheLabel.Height = 20;
                        breatheLabel.Margin = new Thickness(0, 0, 0, 0);
                        breatheLabel.TextAlignment = TextAlignment.Center;
                        breatheLabel.FontSize = 18;
                        breatheLabel.BorderThickness = new Thickness(0);
                        breatheLabel.Foreground = Brushes.Blue;
                        breatheLabel.Background = Brushes.LightGreen;

                        Image statusIcon = new Image();
                        statusIcon.Width = 120;
                        statusIcon.Height = 80;
                        statusIcon.Margin = new Thickness(5, 0, 0, 0);
                        statusIcon.Stretch = Stretch.Fill;

                        // 外部リソースの読み込み
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(imageFile, UriKind.Relative);
                        image.EndInit();

                        //画像を設定
                        statusIcon.Source = image;

                        //ボックスに部品を配置する
                        wp.Children.Add(roomNameLabel);
                        wp.Children.Add(userNameLabel);
                        wp.Children.Add(pulseLabel);
                        wp.Children.Add(breatheLabel);
                        wp.Children.Add(statusIcon);


                        // 表示領域を調整
                        wp.Width = BOX_WIDTH;
                        wp.Height = BOX_HEIGHT;
                        wp.HorizontalAlignment = HorizontalAlignment.Left;
                        wp.VerticalAlignment = VerticalAlignment.Top;

                        //ボックスの状態による色で背景を塗る
                        if (status == 5)
                        {
                            //離床
                            wp.Background = OUT_OF_BED_BRUSH;
                        }
                        else if (status == 6)
                        {
                            //データなし
                            wp.Background = HRRR_ZERO_BRUSH;
                        }
                        else
                        {
                            //正常データ
                            if (boxData.PULSE_COUNT.Equals("0") && boxData.BREATHE_COUNT.Equals("0"))
                            {
                                // Server status 5 takes OUT_OF_BED_BRUSH and status 6, including
                                // the forced out-of-bed case, takes HRRR_ZERO_BRUSH. Otherwise
                                // both vitals reading exactly "0" get the same HRRR_ZERO_BRUSH;
                                // any other value, including an empty string, counts as a reading.
                                wp.Background = HRRR_ZERO_BRUSH;
                            }
                            else
                            {
                                wp.Background = Brushes.White;
                            }
                        }

                        //選択ボックスの背景を再塗装
                        if (_selectBoxName != null & !_selectBoxName.Equals("") && _selectBoxName.Equals(boxName))
                        {
                            // Tiles are rebuilt on every poll, so the highlight is reapplied by
                            // matching the stored tile name, and skipped when both raw vitals are
                            // "0", as in the click handler. Because the match is by position, the
                            // highlight stays on the same index, not the same person, if the
                            // server changes the order.
                            if (!boxData.PULSE_COUNT.Equals("0") || !boxData.BREATHE_COUNT.Equals("0"))
                            {
                                wp.Background = BOX_SELECT_BRUSH;
                            }
                        }

                        //コントロールにボックス名を割り当てる
                        wp.Name = boxName;

                        // ボックス選択時イベント
                        wp.PreviewMouseDown += new MouseButtonEventHandler(wpBox_PreviewMouseDown);

                        //コントロールリストに追加
                        wp_boxlist.Children.Add(wp);

                        //現在表示対象のボックス情報なら、心拍、呼吸、状態アイコンを更新する
                        if (userNo.Equals(select_user_no))
                        {
                            // Keeps the open detail panel current: for the displayed user, the
                            // pulse, breath and icon come from this poll, while the two-week graph
                            // is not fetched again.
                            lbPulse.Content = pulseCount;
                            lbBreathe.Content = breathCount;
                            // 静止画
                            image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(imageFile, UriKind.Relative);
                            image.EndInit();

                            imgRoomStatus.Source = image;
                        }

                    }

                    //リトライカウンターをリセットする
                    retry_count = 0;

                }
                else
                {
                    // A rejected login is reported on every poll that gets it and stops the method
                    // with false, skipping the retry counter.
                    if (code == 401)
                    {
                        MessageBox.Show("ログインに失敗しました。\nアカウントとパスワードを確認してください。", "ログインエラー",
                                        MessageBoxButton.OK, MessageBoxImage.Error);

                        return false;
                    }
                    else
                    {
                        // Other server codes share the retry counter with connection failures:
                        // with the counter at 6 the message is shown and the counter resets,
                        // otherwise it just increases.
                        if (retry_count == 6)
                        {
                            MessageBox.Show("サーバーからエラーが返されました。：" + code);
                            retry_count = 0;
                        }
                        else
                        {
                            retry_count++;
                        }
                        // Every failed poll is logged, whether or not a message box was shown.
                        _logger.Error(System.DateTime.Now.ToString() + ":Sever Connect error:Code NG:"+code);
                    }
                }
            }
            else
            {
                //通信エラー
                if (retry_count == 6)
                {
                    MessageBox.Show("サーバー接続に失敗しました。");
                    retry_count = 0;
                }
                else
                {
                    retry_count++;
                }
                // Same throttled message for a request that returned nothing usable.
                _logger.Error(System.DateTime.Now.ToString() + ":Sever Connect error:Object Null");
            }
            // Reached after success and after every non-401 failure, so polling continues.
            return true;
        }

        /// <summary>
        /// bxBoxリスト上で最後に選択したボックスの背景色を戻す。
        /// </summary>
        private void clearBoxSelect()
        {
            // Restores the background saved when the tile was clicked. With _selectBoxName empty
            // nothing matches, since every tile name starts with box_; if the tiles were rebuilt
            // since the click, the saved brush comes from an earlier poll.
            foreach (WrapPanel wp in wp_boxlist.Children.OfType<WrapPanel>())
            {
                if (wp.Name.Equals(_selectBoxName))
                {
                    wp.Background = _selectBoxColor;
                }
            }
        }
        
        /// <summary>
        /// ボックスリストの１つが選択されたの検知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wpBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {            
            // Order matters: the old highlight has to be cleared before _selectBoxName and
            // _selectBoxColor are overwritten, otherwise the previously selected tile would keep
            // its highlight.
            clearBoxSelect();

            WrapPanel wp = (WrapPanel)sender;
            string boxName = wp.Name;
            _selectBoxName = boxName;
            // The background from before highlighting is saved so clearBoxSelect can put it back.
            _selectBoxColor = wp.Background;

            //_selectBoxName = boxName・・、目的のデータリストのindexが入っている
            string[] strlist = boxName.Split('_');

            string pulseCount = "";
            string breathCount = "";
            if (strlist.Length > 1)
            {
                int index = int.Parse(strlist[1]);
                BoxData boxData = _box_list[index];
                pulseCount = boxData.PULSE_COUNT;
                breathCount = boxData.BREATHE_COUNT;

            }

            // A tile with both vitals "0" is never highlighted, so its no-reading background stays
            // visible while it is selected.
            if (!pulseCount.Equals("0") || !breathCount.Equals("0"))
            {
                wp.Background = BOX_SELECT_BRUSH;
            }
            //詳細情報表示
            tab_box_detail.IsSelected = true;
            //睡眠状態詳細描画
            getBoxDetailData(boxName);

            // Runs after the detail view is filled. It hides the camera info, looks up the viewer
            // account and may start the viewer.
            changeUserForEQC(boxName);
        }

        private void Report_Button_Click(object sender, RoutedEventArgs e)
        {
            //日付選択コントローラに利用可能期間を設定
            dp_print_date.DisplayDateStart = DateTime.Now.AddDays(-90);
            // The date picker's displayed range is limited to the last 90 days up to today.
            dp_print_date.DisplayDateEnd = DateTime.Now;

            tab_report.IsSelected = true;

            //リストボックスのデータをクリア
            lb_print_user.Items.Clear();

            //印刷用リストボックスに利用者情報を追加
            int itcnt = _box_list == null ? 0 : _box_list.Length;
            // _box_list is null until a poll succeeds, and then the list stays empty.
            for (int i = 0; i < itcnt; i++)
            {
                BoxData boxData = _box_list[i];

                // Report IDs use the user number (box_<USER_NO>), unlike tile names, which use the
                // list index; DetailsPrint splits this ID to get the user number back.
                string reportId = "box_" + boxData.USER_NO;
                string roomName = boxData.ROOM_NAME;
                string userName = boxData.USER_NAME;

                PrintData pd = new PrintData(reportId, roomName, userName);
                lb_print_user.Items.Add(pd);
            }
        }

        private void ReportPrint_Button_Click(object sender, RoutedEventArgs e)
        {
            //印刷対象のチェック
            if (lb_print_user.SelectedItems.Count < 1)
            {
                //選択なしならば終了
                MessageBox.Show("利用者を選択してください。");
                return;
            }
            // Only an empty picker text is rejected; the text is forwarded exactly as the picker
            // shows it.
            if (dp_print_date.Text.Equals(""))
            {
                //日付選択なしなら終了
                MessageBox.Show("日付を選択してください。");
                return;
            }

            //日付文字列取得
            string dateString = dp_print_date.Text;

            //選択利用者データ取得
            ObservableCollection<PrintData> selectUserList = new ObservableCollection<PrintData>();
            int numSelectIndex = lb_print_user.SelectedItems.Count;
            for (int i = 0; i < numSelectIndex; i++)
            {
                selectUserList.Add((PrintData)lb_print_user.SelectedItems[i]);
            }

            // These application-wide properties carry the date and the selected users to the print
            // window; they are set before the window is created and opened modally.
            Application.Current.Properties["PRINT_DATE"] = dateString;
            Application.Current.Properties["PRINT_LIST"] = selectUserList;

            PrintWindow printWindow = new PrintWindow();
            printWindow.ButtonName = "ReportPrint";
            printWindow.ShowDialog();
        }

        private void DetailsPrint_Button_Click(object sender, RoutedEventArgs e)
        {

            //印刷対象のチェック
            if (lb_print_user.SelectedItems.Count < 1)
            {
                //選択なしならば終了
                MessageBox.Show("利用者を選択してください。", "警告");
                return;
            }
            if (lb_print_user.SelectedItems.Count > 1)
            {
                //複数選択なら終了
                MessageBox.Show("複数利用者は選択できません。", "警告");
                return;
            }
            if (dp_print_date.Text.Equals(""))
            {
                //日付選択なしなら終了
                MessageBox.Show("日付を選択してください。", "警告");
                return;
            }

            //日付文字列取得
            string dateString = dp_print_date.Text;

            //選択利用者データ取得

            DetailsData details = null;
            int numSelectIndex = lb_print_user.SelectedItems.Count;
            // After the single-selection checks above, this loop runs exactly once, so details is
            // not null below.
            for (int i = 0; i < numSelectIndex; i++)
            {
                PrintData pdata = (PrintData)lb_print_user.SelectedItems[i];
                details = new DetailsData(pdata.ID, pdata.RoomName, pdata.Name);
            }

            // ユーザーIDを取得
            string[] strlist = details.ID.Split('_');
            string userNo = "";
            // Splitting box_<USER_NO> on '_' gives the user number as the second part; a user
            // number containing '_' is cut at its first underscore.
            if (strlist.Length > 1)
            {
                userNo = strlist[1];
            }

            //詳細データ取得アクセスURL
            string webapi_address = _webapi_scheme + "://" + _server_host + "/sleep_monitor/home_monitor/json.php?q=" + "report" + "&type=" + "report" +
                                    "&home_id=" + _home_id + "&user_login=" + _user_login + "&user_pass=" + _user_pass +
                                    "&user_no=" + userNo + "&date=" + dateString;

            //詳細データ取得アクセスHTTP GET
            string dataString = getHttpServerData(webapi_address);

            //データが取得できない場合エラー
            JsonReport input = JsonConvert.DeserializeObject<JsonReport>(dataString);
            // The response is only checked for the presence of data and is not passed on; the
            // print window receives just the date and DetailsData.
            if (input == null || input.data == null)
            {
                MessageBox.Show("詳細データがありません。", "警告");
                return;
            }

            // Same property keys that bt_Details_Click sets before opening its own window.
            Application.Current.Properties["DETAILS_DATE"] = dateString;
            Application.Current.Properties["DETAILS"] = details;

            PrintWindow printWindow = new PrintWindow();
            printWindow.ButtonName = "DetailsPrint";
            printWindow.ShowDialog();
        }

        private void HelpPrint_Button_Click(object sender, RoutedEventArgs e)
        {
            // Help printing needs no selection or date, only the button name.
            PrintWindow printWindow = new PrintWindow();
            printWindow.ButtonName = "HelpPrint";
            printWindow.ShowDialog();
        }

        //空いているエリアにクリックされたとき選択状態を解除する
        private void window_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // isClickBoxDetail is set by the detail area's handler; when it is not set for this
            // click, the selection is cleared and the help tab comes forward. The flag is reset
            // after every window click either way.
            if (!isClickBoxDetail)
            {
                clearBoxSelect();
                _selectBoxName = "";

                tab_help_info.IsSelected = true;
            }
            isClickBoxDetail = false;

        }

        private void Box_detail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the click as coming from the detail area so window_MouseDown keeps the current
            // selection.
            isClickBoxDetail = true;
        }

        private string getHttpServerData(string url)
        {
            // Returns an empty string on any failure, including timeouts and error statuses, which
            // GetResponse reports as exceptions; callers treat an empty result as a null JSON
            // object.
            string resultText = string.Empty;

            try
            {
                System.Net.WebRequest request;

                request = System.Net.WebRequest.Create(url);
                //タイムアウト：10秒
                request.Timeout = 10000;
                // The 10-second timeout covers getting the response, and the using block closes
                // the response stream.
                using (var response = request.GetResponse().GetResponseStream())
                {
                    if (response != null)
                    {
                        using (var stream = new StreamReader(response))
                        {
                            // Lines are concatenated without their line breaks, which does not
                            // change how the JSON parses.
                            while (stream.Peek() > -1)
                            {
                                resultText += stream.ReadLine();
                            }

                        }
                    }

                    Console.ReadLine();
                }

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                // The error is logged with a timestamp and swallowed, so callers only ever see the
                // empty result.
                _logger.Error(System.DateTime.Now.ToString() + ": WebRequest Error :" + err.Message);
            }
            return resultText;
        }

        /// <summary>
        /// 施設情報管理メニュー選択時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // WEB管理画面処理
            Process.Start(_manage_url);
        }

        private void MenuItem_Version_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("CS1000View Ver1.00", "バージョン", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// 詳細ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_Details_Click(object sender, RoutedEventArgs e)
        {
            // Button names have the form bt_Details_N, so the third part is the 1-based slot N;
            // slot 1 maps to detailsDay[0], which is today.
            Button btn = (Button)sender;
            string btnName = btn.Name;
            string[] arrBtnName = btnName.Split('_');
            int day = int.Parse(arrBtnName[2]);

            // The ID and names come from the last getBoxDetailData call. The buttons are only
            // enabled for slots drawn for that user, so this data matches the graph.
            string id = this.detailsID;
            string roomName = lbRoomName.Content.ToString();
            string userName = lbUserName.Content.ToString();
            DetailsData details = new DetailsData(id, roomName, userName);

            // Passes the chosen day's yyyy-MM-dd string and the person to the modal detail window.
            Application.Current.Properties["DETAILS_DATE"] = this.detailsDay[day - 1];
            Application.Current.Properties["DETAILS"] = details;

            DetailsWindow detailWindow = new DetailsWindow();

            detailWindow.ShowDialog();

        }

        private void MenuItem_HomeSetting_Click(object sender, RoutedEventArgs e)
        {
            // Polling is paused while the modal dialog is open; the timer is null when polling
            // never started.
            if (dispatcherTimer != null)
            {
                //タイマー停止
                dispatcherTimer.Stop();
            }

            HomeSettingWindow window = new HomeSettingWindow(_homeSetting);
            window.Owner = this;
            if (window.ShowDialog() == true)
            {
                _homeSetting = window.homeSetting;

                // Every facility field is saved. The app then starts a new instance of its own
                // executable and shuts this one down, because settings are only read in the
                // constructor.
                ini.SetValue("SETTING", "HOME_ID", _homeSetting.homeID);
                ini.SetValue("SETTING", "USER_ID", _homeSetting.userID);
                ini.SetValue("SETTING", "USER_PW", _homeSetting.password);
                ini.SetValue("SETTING", "HOME_NAME", _homeSetting.homeName);

                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }

            // Polling resumes here once the dialog has closed.
            if (dispatcherTimer != null)
            {
                //タイマー再スタート
                dispatcherTimer.Start();
            }
        }

        private void MenuItem_ServerSetting_Click(object sender, RoutedEventArgs e)
        {
            if (dispatcherTimer != null)
            {
                //タイマー停止
                dispatcherTimer.Stop();
            }

            ServerSettingWindow window = new ServerSettingWindow(_serverSetting);
            window.Owner = this;
            if (window.ShowDialog() == true)
            {
                _serverSetting = window.serverSetting;
                // Only the host is persisted; the new instance reads it at startup.
                ini.SetValue("SETTING", "SERVER_HOST", _serverSetting.serverHost);

                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }

            if (dispatcherTimer != null)
            {
                //タイマー再スタート
                dispatcherTimer.Start();
            }
        }

        private void changeUserForEQC(string id)
        {
            // The camera label and video button are hidden first, so they stay hidden when the
            // account lookup fails or the tile has no camera number.
            showEQCInfoOnDetail(false);

            // The viewer account is fetched from the server again on every tile click.
            if (!getEQCUser())
            {
                return;
            }
            // Without both a mail and a password, neither the camera info nor the viewer is
            // touched.
            if (string.IsNullOrEmpty(_eqcUserData.USER_MAIL) || string.IsNullOrEmpty(_eqcUserData.PASSWORD))
            {
                return;
            }

            string[] arrOfStr = id.Split('_');
            if (arrOfStr.Length > 1)
            {
                int index = int.Parse(arrOfStr[1]);
                BoxData boxData = _box_list[index];

                string cameraNo = boxData.CAMERA_NO;
                // The camera label and video button appear only when the tile has a CAMERA_NO.
                if (!string.IsNullOrEmpty(cameraNo))
                {
                    showEQCInfoOnDetail(true, cameraNo);
                }

                // An automatic launch for the new tile happens only when a viewer process is
                // already running; otherwise the viewer waits for the video button.
                if (isEQCViewerExist())
                {
                    execEQCViewer(boxData);
                }
            }
        }

        private void showEQCInfoOnDetail(bool show,string cameraNo = "")
        {
            if (show)
            {
                lbCameraNo.Content = cameraNo;
                lbCameraNo.Visibility = Visibility.Visible;
                btVideo.Visibility = Visibility.Visible;
            }
            else
            {
                lbCameraNo.Content = string.Empty;
                // Hidden keeps the controls' layout space, so the detail panel does not shift when
                // they appear or disappear.
                lbCameraNo.Visibility = Visibility.Hidden;
                btVideo.Visibility = Visibility.Hidden;
            }
        }

        private bool getEQCUser()
        {
            bool succeeded = false;

            // Blanked before the request, so a failed lookup leaves empty credentials and
            // changeUserForEQC stops.
            _eqcUserData.USER_MAIL = string.Empty;
            _eqcUserData.PASSWORD = string.Empty;
            _eqcUserData.API_URL = "dummy_url";

            string webapi_address = _webapi_scheme + "://" + _server_host + "/sleep_monitor/home_monitor/json.php?q=" + "pc" + "&type=" + "eqcuser" + "&home_id=" + _home_id + "&user_login=" + _user_login + "&user_pass=" + _user_pass;
            try
            {
                string dataString = getHttpServerData(webapi_address);
                JsonEQCUser input = JsonConvert.DeserializeObject<JsonEQCUser>(dataString);
                // Only the first data entry is used. An empty array makes data[0] throw, and the
                // catch turns that, like a parse failure, into a false result.
                if(input != null && int.Parse(input.code) == 200)
                {
                    // The whole object is replaced, so fields missing from the JSON come back
                    // null; the IsNullOrEmpty checks in changeUserForEQC cover both null and
                    // empty.
                    _eqcUserData = input.data[0];
                    succeeded = true;
                }
            }
            catch (Exception err)
            {
                _logger.Error(System.DateTime.Now.ToString() + ":EQCユーザー取得エラー:" + err.Message);
            }

            return succeeded;
        }

        private static string quoteArgument(string value)
        {
            // Follows the usual Windows command-line quoting rule: backslashes directly before a
            // quote are doubled and the quote is escaped, so a\"b becomes a\\\"b, and the viewer
            // reads it back as a\"b. Null becomes an empty quoted argument.
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
            // becomes C:\dir\\ before quoting.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private bool execEQCViewer(BoxData boxData)
        {
            bool succeeded = false;
            ProcessStartInfo psi = new ProcessStartInfo();

            // Six quoted positional arguments in a fixed order: room, user, account mail,
            // password, API URL, camera number.
            psi.FileName = _eqcViewerPath;
            psi.Arguments = string.Format("{0} {1} {2} {3} {4} {5}",
                                quoteArgument(boxData.ROOM_NAME),
                                quoteArgument(boxData.USER_NAME),
                                quoteArgument(_eqcUserData.USER_MAIL),
                                quoteArgument(_eqcUserData.PASSWORD),
                                quoteArgument(_eqcUserData.API_URL),
                                quoteArgument(boxData.CAMERA_NO));
            // The logged copy puts *** in the password position and keeps the other five arguments
            // as passed.
            _logger.Error("args:" + string.Format("{0} {1} {2} {3} {4} {5}",
                                quoteArgument(boxData.ROOM_NAME),
                                quoteArgument(boxData.USER_NAME),
                                quoteArgument(_eqcUserData.USER_MAIL),
                                "***",
                                quoteArgument(_eqcUserData.API_URL),
                                quoteArgument(boxData.CAMERA_NO)));

            // A launch failure, for example a missing EQCViewer.exe at _eqcViewerPath, is logged
            // and reported to the user, and false is returned; neither caller uses the result.
            try
            {
                Process.Start(psi);
                succeeded = true;
            }
            catch (Exception err)
            {
                _logger.Error(System.DateTime.Now.ToString() + ":EQCViewer起動エラー:" + err.Message);
                MessageBox.Show("GALLEREX QBiC CLOUD連携アプリの起動に失敗しました。", "エラー");
            }

            return succeeded;
        }

        private void killEQCViewer()
        {
            // Ends every running process with the viewer's file name, including instances this
            // window did not start.
            string eqcViewerName = System.IO.Path.GetFileNameWithoutExtension(_eqcViewerPath);
            foreach(Process proc in Process.GetProcessesByName(eqcViewerName))
            {
                proc.Kill();
            }
        }

        private bool isEQCViewerExist()
        {
            // Uses the same name match as killEQCViewer, so any running process with that name
            // counts.
            string eqcViewerName = System.IO.Path.GetFileNameWithoutExtension(_eqcViewerPath);
            if (Process.GetProcessesByName(eqcViewerName).Count() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void Video_Button_Click(object sender, RoutedEventArgs e)
        {
            // Uses the current selection. After a click on empty window space, _selectBoxName is
            // "", Split gives one part, and nothing is launched.
            string boxName = _selectBoxName;
            string[] arrOfStr = boxName.Split('_');
            if (arrOfStr.Length > 1)
            {
                int index = int.Parse(arrOfStr[1]);
                BoxData boxData = _box_list[index];
                execEQCViewer(boxData);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Viewer processes are ended after the base close handling, so none outlive the main
            // window.
            base.OnClosed(e);
            killEQCViewer();
        }
    }
}
