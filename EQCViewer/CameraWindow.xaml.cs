/*
 * Drives a WPF camera viewer window that logs in to a camera service, plays the camera's live
 * stream or recorded clips around listed events, and saves a trimmed clip to the Downloads folder.
 * At startup it reads the command line, and a later launch hands its arguments over IPC so the
 * running window switches camera instead. Network work runs on the shared _worker
 * BackgroundWorker: each start method packs a WorkerArgs subclass, workerProcess picks the routine
 * by workerName, and workerCompleted routes the result back on the UI thread by the same name. The
 * _playerStatus value moves through start methods, media events and buttons, and the visible*
 * helpers redraw the controls from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;
using NLog;

using EQCViewer.Common;

namespace EQCViewer
{
    /// <summary>
    /// CameraWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CameraWindow : Window
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        // 設定ファイル
        private readonly string INI_FILE = "EQCView.ini";
        /// <summary>
        /// Section and key names used in the INI file kept in the per-user folder. EVENT keys hold
        /// one flag per event type, where 1 shows that type. WINDOW_POSITION keys hold the bounds
        /// and state written by SaveWindowPos. EQC holds the live timeout in seconds.
        /// </summary>
        private readonly string SECTION_EVENT = "EVENT";
        private readonly string SECTION_WINDOW_POSITION = "WINDOW_POSITION";
        private readonly string SECTION_EQC = "EQC";
        private readonly string KEY_LEFT = "LEFT";
        private readonly string KEY_TOP = "TOP";
        private readonly string KEY_WIDTH = "WIDTH";
        private readonly string KEY_HEIGHT = "HEIGHT";
        private readonly string KEY_STATE = "STATE";
        private readonly string KEY_EVENT_OUT_OF_BED = "OUT_OF_BED";
        private readonly string KEY_EVENT_HR_OVER = "HR_OVER";
        private readonly string KEY_EVENT_HR_UNDER = "HR_UNDER";
        private readonly string KEY_EVENT_RR_OVER = "RR_OVER";
        private readonly string KEY_EVENT_RR_UNDER = "RR_UNDER";
        private readonly string KEY_EVENT_SYSTEM_ERROR = "SYSTEM_ERROR";
        private readonly string KEY_EVENT_MOTION = "MOTION";
        private readonly string KEY_EQC_LIVE_TIMEOUT = "LIVE_TIMEOUT";

        /// <summary>
        /// Volume levels on the 0 to 1 scale of slider_volume. MUTE_VOLUME marks the muted state
        /// that the volume button checks. DEFAULT_VOLUME also matches the threshold in
        /// visibleVolumeButton, where any level above zero and below 0.5 shows the lower-volume
        /// icon.
        /// </summary>
        private const double DEFAULT_VOLUME = 0.5;
        private const double MUTE_VOLUME = 0d;

        /// <summary>
        /// Live auto-stop timeout in seconds. The INI value is clamped only from above, so 7200
        /// becomes 3600, and a missing key yields 300, which is five minutes.
        /// </summary>
        private const int TIME_OUT_SECOND_MAX_LIVE = 3600;
        private const int TIME_OUT_SECOND_DEFAULT_LIVE = 300;

        /// <summary>
        /// Main grid sizes. The ROW constants are applied as row heights. Row 3 and column 2 are
        /// applied as star weights so the video area takes the space left over, and every other row
        /// and column gets a fixed pixel size.
        /// </summary>
        private const int MAIN_GRID_ROW_1_WIDTH = 10;
        private const int MAIN_GRID_ROW_2_WIDTH = 32;
        private const int MAIN_GRID_ROW_3_WIDTH = 360;
        private const int MAIN_GRID_ROW_4_WIDTH = 20;
        private const int MAIN_GRID_ROW_5_WIDTH = 40;
        private const int MAIN_GRID_ROW_6_WIDTH = 10;

        /// <summary>
        /// Column 4 is the side panel and column 5 its 10-pixel margin. setMainWindowLayout sets
        /// both to zero for a live-only plan.
        /// </summary>
        private const int MAIN_GRID_COL_1_WIDTH = 10;
        private const int MAIN_GRID_COL_2_WIDTH = 640;
        private const int MAIN_GRID_COL_3_WIDTH = 10;
        private const int MAIN_GRID_COL_4_WIDTH = 280;
        private const int MAIN_GRID_COL_5_WIDTH = 10;

        /// <summary>
        /// The small size becomes the window's minimum size in the constructor.
        /// </summary>
        private const int WINDOW_SMALL_WIDTH = 964;
        private const int WINDOW_SMALL_HEIGHT = 510;
        private const int WINDOW_LARGE_WIDTH = 1284;
        private const int WINDOW_LARGE_HEIGHT = 690;

        /// <summary>
        /// Paths filled in by the constructor. The executable's folder is where ffmpeg.exe is
        /// looked for, and _tempPath is the work folder for downloaded segments and ffmpeg output.
        /// </summary>
        private string _exePath = String.Empty;
        private string _exeFullPath = String.Empty;
        private string _startupPath = String.Empty;
        private string _tempPath = String.Empty;
        private string _iniFilePath = String.Empty;

        // 設定
        private IpcUtility.IpcManager _ipcMgr;
        /// <summary>
        /// Stream URL templates for String.Format. LIVE_URL takes server, application name, device
        /// id, access token and the device id again. VOD_URL takes server, application name, device
        /// id, file name, access token and device id, with the file name appended directly after
        /// the device id.
        /// </summary>
        private readonly string LIVE_URL = "https://{0}.videocloud.example/{1}/{2}/playlist.m3u8?token={3}&deviceid={4}";
        private readonly string VOD_URL = "https://{0}.videocloud.example:443/{1}/_definst_/mp4:{2}{3}/playlist.m3u8?token={4}&deviceid={5}";
        /// <summary>
        /// Length in milliseconds of the clip requested for a download: 180000 is three minutes. It
        /// is passed to api_vodGet as the duration.
        /// </summary>
        private readonly int DOWNLOAD_DURATION = 180000;
        /// <summary>
        /// Fixed names of ffmpeg's joined output, its trimmed output and the concat list file. All
        /// of them resolve inside _tempPath because ffmpeg runs with that working directory.
        /// </summary>
        private readonly string UNION_MP4 = "union.mp4";
        private readonly string CUT_OUT_MP4 = "cut.mp4";
        private readonly string UNION_LIST_FILE = "list.txt";


        // ---- EQC関連情報の定義

        private const string _appGuid = "{23097417-25f2-43e8-a82a-cf459b26b0eb}";
        /// <summary>
        /// True in a second instance that found another one already running. Window_Closing then
        /// skips saving the window position and stopping the timers.
        /// </summary>
        private bool _isDuplicated;

        /// <summary>
        /// Per-camera state, replaced with fresh objects by initializeWindow and filled in by the
        /// worker completion handlers. _token holds the access and refresh tokens, _deviceInfo the
        /// camera id and plan, _serverInfo the stream servers, and _eventList the raw events of the
        /// selected day.
        /// </summary>
        private EQCAccess _eqcAccess;
        private Token _token;
        private DeviceInfo _deviceInfo;
        private ServerInfo _serverInfo;
        private List<EventData> _eventList;
        private UserInfo _userInfo;
        private EventSetting _eventSetting;
        /// <summary>
        /// Maps an event type string to a bool that says whether refreshEventList shows events of
        /// that type. A type missing from the table is not shown.
        /// </summary>
        private Hashtable _notificationTable;
        private VodFileList _vodFileList;
        /// <summary>
        /// Segment list for a download. api_vodGet writes it on the worker thread inside
        /// downloadWorker, and it is kept apart from _vodFileList, which the player reads.
        /// </summary>
        private VodFileList _downloadFileList;
        /// <summary>
        /// Placeholder shown in the clock label when the current VOD index has no matching file.
        /// </summary>
        private readonly string DEFAULT_VOD_DATETIME = "----年--月--日 --:--:--";

        // EQC限定で使う情報
        private EQCUserInfo _eqcUserInfo;
        /// <summary>
        /// API base address taken from argument 5 at first launch. The IPC path does not read that
        /// argument, so initializeWindow keeps building EQCAccess from this first value after a
        /// camera change.
        /// </summary>
        private string _eqcApiUrl;

        // 再生管理
        private EventData _selEventData;
        /// <summary>
        /// Sum in milliseconds of the durations of all VOD files. It serves as the play slider's
        /// maximum and identifies a seek to the very end of the clip.
        /// </summary>
        private long _vodTotalDuration;
        /// <summary>
        /// Index into _vodFileList.filelist of the file now loaded in the player.
        /// </summary>
        private int _vodPlayIndex;
        private double _volume = DEFAULT_VOLUME;
        /// <summary>
        /// Level restored when the volume button unmutes. sliderVolume_ValueChanged stores the
        /// level the slider had just before it reached zero.
        /// </summary>
        private double _prevVolume = DEFAULT_VOLUME;
        /// <summary>
        /// Guards against a loop between slider and player. _sliderPlayDrag is set while the user
        /// drags, and briefly inside ChangeMediaPosition, so position updates leave the slider
        /// alone. _sliderMediaChange is set while code moves the slider, so its ValueChanged
        /// handler does not seek in turn.
        /// </summary>
        private bool _sliderPlayDrag;
        private bool _sliderMediaChange;
        /// <summary>
        /// True for the normal windowed layout and false for full screen. It decides what
        /// setMainWindowLayout applies and which full-screen button is visible.
        /// </summary>
        private bool _isNormalWindowSize = true;

        // Window管理
        private enum POPUP_MESSAGE_MODE
        {
            /// <summary>
            /// How a popup leaves. NO_CLOSE stays until it is replaced or force-hidden, and the
            /// window and button click handlers leave it in place. TOUCH_CLOSE stays until a click
            /// fades it out. AUTO_CLOSE plays the fade-in-and-out storyboard.
            /// </summary>
            NO_CLOSE = 0,
            TOUCH_CLOSE,
            AUTO_CLOSE
        }
        private enum POPUP_MESSAGE_TYPE
        {
            INFORMATION,
            WARNING,
            ERROR
        }
        private enum POPUP_MESSAGE_POSITION
        {
            /// <summary>
            /// Where showPopupMessage aligns the popup border inside its parent.
            /// </summary>
            TOP_LEFT,
            TOP_RIGHT,
            BOTTOM_LEFT,
            BOTTOM_RIGHT,
            CENTER
        }

        /// <summary>
        /// Window state to return to when leaving full screen. restoreWindowPos seeds it, and
        /// setMainWindowLayout saves it before maximizing.
        /// </summary>
        private WindowState prevWindowState;
        private POPUP_MESSAGE_MODE _popupMessageMode = POPUP_MESSAGE_MODE.AUTO_CLOSE;

        /// <summary>
        /// Player lifecycle. startLive and startVod set PREPARE_*, and OnMediaOpened turns that
        /// into PLAY_*. The pause button gives PAUSE_*, the stop button gives END_*, and
        /// OnMediaClosed returns END_* to IDLE. OnMediaFailed and failed workers drop straight to
        /// IDLE.
        /// </summary>
        private enum PlayerStatus
        {
            IDLE,           // 待機中
            PREPARE_LIVE,   // ライブ準備
            PREPARE_VOD,    // VOD準備
            PLAY_LIVE,      // ライブ再生
            PLAY_VOD,       // VOD再生
            PAUSE_LIVE,     // ライブ再生一時停止
            PAUSE_VOD,      // VOD再生一時停止
            END_LIVE,       // ライブ再生終了
            END_VOD,        // VOD再生終了
            STOPPING_LIVE,  // ライブ再生停止中
            STOPPING_VOD,   // VOD再生停止中
        }

        private PlayerStatus _playerStatus;
        /// <summary>
        /// _isLivePlan comes from the device's plan and hides the event panel and the row below the
        /// video. _isCameraEnabled turns true only after camera info or a token refresh succeeds,
        /// and the token timer does nothing while it is false.
        /// </summary>
        private bool _isLivePlan;
        private bool _isCameraEnabled;

        /// <summary>
        /// Set at the start of Window_Closing. Most UI helpers return at once while it is set, so
        /// calls still queued on the dispatcher do not touch the controls of a closing window.
        /// </summary>
        bool _isWindowClosing;

        // IDトークンのリフレッシュ間隔
        private DispatcherTimer timerRefreshToken;
        /// <summary>
        /// Age in milliseconds after which the minute timer refreshes the token: 30 × 60 × 1000 =
        /// 1,800,000.
        /// </summary>
        private const long TIME_INTERVAL_MS_REFRESH_TOKEN = 30 * 60 * 1000;     // 30分

        // ライブ再生停止タイマー
        private DispatcherTimer timerStopLive;

        // 設定ファイル管理
        private IniFile _iniFile;

        // バックグラウンド処理
        private BackgroundWorker _worker;

        /// <summary>
        /// Builds the folders, settings, timers, event filter and grid sizes before the window
        /// appears. Nothing here touches the network; that waits for Window_Loaded.
        /// </summary>
        public CameraWindow()
        {
            InitializeComponent();

            // 実行ファイルのパス
            _exePath = System.Environment.GetCommandLineArgs()[0];
            // Argument 0 is resolved to an absolute path, so _startupPath, where ffmpeg.exe is
            // looked for, does not depend on the working directory.
            _exeFullPath = System.IO.Path.GetFullPath(_exePath);
            _startupPath = System.IO.Path.GetDirectoryName(_exeFullPath);

            // 作業フォルダを%LOCALAPPDATA%配下に作成する
            string tempAppPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EQCViewer");
            if (!Directory.Exists(tempAppPath))
            {
                Directory.CreateDirectory(tempAppPath);
            }
            // Each folder is created only when missing. The temp subfolder holds segment downloads
            // and ffmpeg files, which createDownloadMP4 deletes afterwards.
            _tempPath = System.IO.Path.Combine(tempAppPath, "temp");
            if (!Directory.Exists(_tempPath))
            {
                Directory.CreateDirectory(_tempPath);
            }

            // 設定ファイル初期化
            _iniFilePath = System.IO.Path.Combine(tempAppPath, INI_FILE);
            // The INI file lives in the per-user application folder, not beside the executable.
            _iniFile = new IniFile(_iniFilePath);

            // IDトークンのリフレッシュ間隔
            timerRefreshToken = new DispatcherTimer();
            // The timer ticks every minute, and procUpdateAccessTokenTimer decides on each tick
            // whether the token is old enough to refresh.
            timerRefreshToken.Interval = new TimeSpan(0, 1, 0);
            timerRefreshToken.Tick += procUpdateAccessTokenTimer;
            timerRefreshToken.Start();

            // Liveタイムアウト
            int timeoutSec = _iniFile.getValueInt(SECTION_EQC, KEY_EQC_LIVE_TIMEOUT, TIME_OUT_SECOND_DEFAULT_LIVE);
            if (timeoutSec > TIME_OUT_SECOND_MAX_LIVE) timeoutSec = TIME_OUT_SECOND_MAX_LIVE;
            timerStopLive = new DispatcherTimer();
            timerStopLive.Interval = new TimeSpan(0, 0, timeoutSec);
            // This timer is armed later, by ctrlStopLiveTimer, when a live stream is preparing or
            // playing.
            timerStopLive.Tick += procStopLiveTimer;

            // 通知状態を最新に更新
            _eventSetting = new EventSetting();
            // A stored 1 enables an event type and any other number disables it. A missing key
            // defaults to 1, so with no INI file every type starts enabled.
            _eventSetting.enableOutofBed = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_OUT_OF_BED, 1) == 1;
            _eventSetting.enableHROver = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_HR_OVER, 1) == 1;
            _eventSetting.enableHRUnder = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_HR_UNDER, 1) == 1;
            _eventSetting.enableRROver = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_RR_OVER, 1) == 1;
            _eventSetting.enableRRUnder = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_RR_UNDER, 1) == 1;
            _eventSetting.enableSystemError = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_SYSTEM_ERROR, 1) == 1;
            _eventSetting.enableMotion = _iniFile.getValueInt(SECTION_EVENT, KEY_EVENT_MOTION, 1) == 1;
            _notificationTable = new Hashtable();
            // Keys are the event type strings that refreshEventList looks up from EventData.type.
            _notificationTable["sleep_out_of_bed"] = _eventSetting.enableOutofBed;
            _notificationTable["sleep_hr_over"] = _eventSetting.enableHROver;
            _notificationTable["sleep_hr_under"] = _eventSetting.enableHRUnder;
            _notificationTable["sleep_rr_over"] = _eventSetting.enableRROver;
            _notificationTable["sleep_rr_under"] = _eventSetting.enableRRUnder;
            _notificationTable["sleep_system_error"] = _eventSetting.enableSystemError;
            _notificationTable["motion"] = _eventSetting.enableMotion;

            // レイアウト
            this.MainGridRow1.Height = new GridLength(MAIN_GRID_ROW_1_WIDTH, GridUnitType.Pixel);
            this.MainGridRow2.Height = new GridLength(MAIN_GRID_ROW_2_WIDTH, GridUnitType.Pixel);
            // Row 3 and column 2 are star-sized so the video grows with the window, while the
            // margins, title row, play bar and side panel keep fixed pixel sizes.
            this.MainGridRow3.Height = new GridLength(MAIN_GRID_ROW_3_WIDTH, GridUnitType.Star);
            this.MainGridRow4.Height = new GridLength(MAIN_GRID_ROW_4_WIDTH, GridUnitType.Pixel);
            this.MainGridRow5.Height = new GridLength(MAIN_GRID_ROW_5_WIDTH, GridUnitType.Pixel);
            this.MainGridRow6.Height = new GridLength(MAIN_GRID_ROW_6_WIDTH, GridUnitType.Pixel);
            this.MainGridCol1.Width = new GridLength(MAIN_GRID_COL_1_WIDTH, GridUnitType.Pixel);
            this.MainGridCol2.Width = new GridLength(MAIN_GRID_COL_2_WIDTH, GridUnitType.Star);
            this.MainGridCol3.Width = new GridLength(MAIN_GRID_COL_3_WIDTH, GridUnitType.Pixel);
            this.MainGridCol4.Width = new GridLength(MAIN_GRID_COL_4_WIDTH, GridUnitType.Pixel);
            this.MainGridCol5.Width = new GridLength(MAIN_GRID_COL_5_WIDTH, GridUnitType.Pixel);
            this.MainWindow.MinWidth = WINDOW_SMALL_WIDTH;
            this.MainWindow.MinHeight = WINDOW_SMALL_HEIGHT;

            // Window管理
            _isDuplicated = false;
            _isWindowClosing = false;
            _isNormalWindowSize = true;

            // 音量
            _volume = DEFAULT_VOLUME;

            // The one worker shared by all network jobs. Its start methods return false while it
            // is busy, so only one such job runs at a time. changeCamera uses a worker of its own
            // to wait for this one.
            _worker = new BackgroundWorker();
            _worker.DoWork += workerProcess;
            _worker.RunWorkerCompleted += workerCompleted;

            // イベントハンドラ設定
            videoPlayer.MediaUriPlayer.MediaPositionChanged += OnMediaPositionChanged;
        }

        /// <summary>
        /// Joins the IPC channel keyed by the application id. The first instance becomes the server
        /// and gets IpcCallback_ClientStarted for each later launch. A later instance is not the
        /// server, so it pauses and closes itself, and the running window switches camera.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            _logger.Info("起動");
            _ipcMgr = new IpcUtility.IpcManager(_appGuid);
            _ipcMgr.Connect(this, IpcCallback_ClientStarted);
            if (!_ipcMgr.IsServer)
            {
                // データ送信のため適当にウエイトする
                System.Threading.Thread.Sleep(1000);
                // Set before Close, so Window_Closing leaves the saved window position and the
                // timers alone in this instance.
                _isDuplicated = true;
                this.Close();
            }
        }


        /// <summary>
        /// Expects argument 1 as room name, 2 user name, 3 login email, 4 password, 5 API base
        /// address and an optional 6 camera serial. Fewer than six entries, counting the
        /// executable, closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Count() < 6)
            {
                _logger.Error("起動パラメータ不正");
                this.Close();
                return;
            }

            restoreWindowPos();

            // 自身をアクティブにし、前面に表示させる
            MainWindow.Activate();
            // Raising Topmost and dropping it again brings the window to the front without leaving
            // it always on top.
            MainWindow.Topmost = true;
            MainWindow.Topmost = false;

            string roomName = args[1];
            string userName = args[2];
            string userEmail = args[3];
            string userPassword = args[4];
            string serial = (args.Count() >= 7) ? args[6] : String.Empty;
            // _eqcApiUrl has to be set before initializeWindow, which builds EQCAccess from it.
            _eqcApiUrl = args[5];

            initializeWindow(roomName, userName, userEmail, userPassword, serial);

            // eqc情報更新
            if (!String.IsNullOrEmpty(serial))
            {
                getCameraInfo(userEmail, userPassword, serial);
            }
            else
            {
                // Without a serial there is no camera to query, so the window stays blocked behind
                // the overlay with a warning that clicks do not close.
                showProhibitedWindow(true);
                showPopupMessage(POPUP_MESSAGE_TYPE.WARNING, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.NO_CLOSE, util.getStringFromResource("string_error_no_camera"));
            }
        }

        /// <summary>
        /// Runs in the first instance when a later launch passes its arguments, laid out as in
        /// Window_Loaded. The API address in entry 5 is not read here. changeCamera then switches
        /// the window to the new camera.
        /// </summary>
        private void IpcCallback_ClientStarted()
        {
            string[] args = _ipcMgr.ReceiveArgs();
            // Malformed arguments from a later launch close this running window as well.
            if (args.Count() < 6)
            {
                _logger.Error("起動パラメータ不正");
                this.Close();
                return;
            }

            string roomName = args[1];
            string userName = args[2];
            string userEmail = args[3];
            string userPassword = args[4];
            string serial = (args.Count() >= 7) ? args[6] : String.Empty;

            changeCamera(roomName, userName, userEmail, userPassword, serial);
        }

        /// <summary>
        /// Marks the window as closing first so queued UI helpers stop, then releases the IPC
        /// channel.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _isWindowClosing = true;

            _ipcMgr?.Dispose();

            // Window座標保存
            if (!_isDuplicated)
            {
                SaveWindowPos();
                timerRefreshToken.Stop();
                timerStopLive.Stop();
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        //----------------------------------------

        private void SaveWindowPos()
        {
            // Stores the bounds truncated to whole pixels and the WindowState as its enum number,
            // which restoreWindowPos reads back.
            _iniFile.setValue(SECTION_WINDOW_POSITION, KEY_LEFT, ((int)this.MainWindow.Left).ToString());
            _iniFile.setValue(SECTION_WINDOW_POSITION, KEY_TOP, ((int)this.MainWindow.Top).ToString());
            _iniFile.setValue(SECTION_WINDOW_POSITION, KEY_WIDTH, ((int)this.MainWindow.Width).ToString());
            _iniFile.setValue(SECTION_WINDOW_POSITION, KEY_HEIGHT, ((int)this.MainWindow.Height).ToString());
            _iniFile.setValue(SECTION_WINDOW_POSITION, KEY_STATE, ((int)this.MainWindow.WindowState).ToString());
        }

        /// <summary>
        /// Restores the saved bounds only when all five values exist. Each part is checked
        /// separately: the position is applied only if the window would end inside the virtual
        /// screen, and the size only if it fits the work area. For example, left 1000 with width
        /// 964 on a 1920-pixel virtual screen ends at 1964, so the left edge is not applied while
        /// the width still is.
        /// </summary>
        private void restoreWindowPos()
        {
            int left = _iniFile.getValueInt(SECTION_WINDOW_POSITION, KEY_LEFT, -1);
            int top = _iniFile.getValueInt(SECTION_WINDOW_POSITION, KEY_TOP, -1);
            int width = _iniFile.getValueInt(SECTION_WINDOW_POSITION, KEY_WIDTH, -1);
            int height = _iniFile.getValueInt(SECTION_WINDOW_POSITION, KEY_HEIGHT, -1);
            int state = _iniFile.getValueInt(SECTION_WINDOW_POSITION, KEY_STATE, -1);

            if (left == -1 || top == -1 || width == -1 || height == -1 || state == -1)
            {
                return;
            }

            if (left >= 0 && left + width < SystemParameters.VirtualScreenWidth)
            {
                this.MainWindow.Left = left;
            }

            if (top >= 0 && top + height < SystemParameters.VirtualScreenHeight)
            {
                this.MainWindow.Top = top;
            }

            if (width > 0)
            {
                if (width <= System.Windows.SystemParameters.WorkArea.Width)
                {
                    this.MainWindow.Width = width;
                }
            }

            if (height > 0)
            {
                if (height <= System.Windows.SystemParameters.WorkArea.Height)
                {
                    this.MainWindow.Height = height;
                }
            }

            // Only the three defined WindowState numbers are accepted, and the restored state also
            // seeds prevWindowState for leaving full screen later.
            if (state == (int)WindowState.Minimized || state == (int)WindowState.Maximized || state == (int)WindowState.Normal)
            {
                this.MainWindow.WindowState = (WindowState)state;
                this.prevWindowState = this.MainWindow.WindowState;
            }
        }

        //----------------------------------------

        private void initializeWindow(string roomName, string userName, string userEmail, string userPassword, string serial)
        {
            // Resets the window for a camera, both at startup and after a camera change. It stops
            // playback, recreates all per-camera state and the API client, returns the player to
            // IDLE, redraws the controls for that state and clears any popup.
            closeVideoPlayer();
            setPlayTime();
            // Goes through slider_volume, whose ValueChanged handler, when the value differs,
            // pushes the level into the player and updates the volume icon.
            setVolume(_volume);

            _token = new Token();
            _userInfo = new UserInfo();
            _deviceInfo = new DeviceInfo();
            _serverInfo = new ServerInfo();
            _eventList = new List<EventData>();
            _selEventData = new EventData();
            _vodFileList = new VodFileList();
            _downloadFileList = new VodFileList();

            _eqcUserInfo = new EQCUserInfo();
            _eqcAccess = new EQCAccess(_eqcApiUrl, _logger);

            _isLivePlan = false;
            _isCameraEnabled = false;

            // IDLE is set before the visible* calls below, so they hide the play controls, live
            // mark, play bar and clock.
            _playerStatus = PlayerStatus.IDLE;

            _userInfo.roomName = roomName;
            _userInfo.userName = userName;

            _eqcUserInfo.userEmail = userEmail;
            _eqcUserInfo.userPassword = userPassword;

            visibleDownloadButton();
            visiblePlayPauseButton();
            visibleSmallLargeWindowButton();
            visiblePlayBar();
            visiblePlayTime();
            visibleLiveMark();

            setVideoTitle(roomName, userName, serial);
            showMessage(String.Empty);
            showVideoInfo(String.Empty);
            hidePopupMessage(true);
            showProgressRing(false);
            showProhibitedWindow(false);

            // Cancels any pending live timeout from the previous camera.
            timerStopLive.Stop();
        }

        #region 内部データクラス

        /// <summary>
        /// Row shown in the event list: date is the local time of day as HH:mm:ss, and name is the
        /// event name. Header sorting reads these properties by the names in the column binding
        /// paths through reflection, so the property names must keep matching those paths.
        /// </summary>
        private class EventItem
        {
            public EventItem()
            {
                date = String.Empty;
                name = String.Empty;
            }

            public String date { get; set; }
            public String name { get; set; }
        }

        /// <summary>
        /// Room and user names from the command line. They appear in the title and in the
        /// downloaded file's name.
        /// </summary>
        private class UserInfo
        {
            public UserInfo()
            {
                roomName = String.Empty;
                userName = String.Empty;
            }

            public String roomName { get; set; }
            public String userName { get; set; }
        }

        #endregion

        #region workerProcess

        /// <summary>
        /// Base of every job argument. workerName selects the routine in workerProcess, and each
        /// start method sets it to that routine's name.
        /// </summary>
        private class WorkerArgs
        {
            public WorkerArgs()
            {
                workerName = String.Empty;
            }

            public String workerName { get; set; }
        }

        /// <summary>
        /// Login credentials and the serial of the camera to look up.
        /// </summary>
        private class GetCameraInfoArgs : WorkerArgs
        {
            public GetCameraInfoArgs()
            {
                userInfo = new EQCUserInfo();
                cameraSerial = String.Empty;
            }

            public EQCUserInfo userInfo { get; set; }
            public String cameraSerial { get; set; }
        }

        /// <summary>
        /// Stored credentials for a fallback login, plus the token whose refresh token is tried
        /// first.
        /// </summary>
        private class UpdateAccessTokenArgs : WorkerArgs
        {
            public UpdateAccessTokenArgs()
            {
                eqcUserInfo = new EQCUserInfo();
                token = new Token();
            }

            public EQCUserInfo eqcUserInfo { get; set; }
            public Token token { get; set; }
        }

        /// <summary>
        /// Day range that getEventListWorker fetches in six-hour slices.
        /// </summary>
        private class EventListArgs : WorkerArgs
        {
            public EventListArgs()
            {
                accessToken = String.Empty;
                deviceId = String.Empty;
                since = new DateTime();
                until = new DateTime();
            }

            public String accessToken { get; set; }
            public String deviceId { get; set; }
            public DateTime since { get; set; }
            public DateTime until { get; set; }
        }

        private class LiveArgs : WorkerArgs
        {
            public LiveArgs()
            {
                accessToken = String.Empty;
                deviceId = String.Empty;
            }

            public String accessToken { get; set; }
            public String deviceId { get; set; }
        }

        /// <summary>
        /// Range of recorded video to play. When playback starts from the event list, the range
        /// runs from one minute before the event to two minutes after it.
        /// </summary>
        private class VodArgs : WorkerArgs
        {
            public VodArgs()
            {
                accessToken = String.Empty;
                deviceId = String.Empty;
                since = new DateTime();
                until = new DateTime();
            }

            public String accessToken { get; set; }
            public String deviceId { get; set; }
            public DateTime since { get; set; }
            public DateTime until { get; set; }
        }

        /// <summary>
        /// Input of a download: a start time and a length in milliseconds. startDownload leaves
        /// until at its default.
        /// </summary>
        private class DownloadArgs : WorkerArgs
        {
            public DownloadArgs()
            {
                accessToken = String.Empty;
                deviceId = String.Empty;
                since = new DateTime();
                until = new DateTime();
                duration = 0;
            }

            public String accessToken { get; set; }
            public String deviceId { get; set; }
            public DateTime since { get; set; }
            public DateTime until { get; set; }
            public long duration { get; set; }
        }

        /// <summary>
        /// Arguments of a later launch, carried through the worker to its completion handler.
        /// eqcApiUrl stays empty because changeCamera does not set it.
        /// </summary>
        private class ChangeCameraArgs : WorkerArgs
        {
            public ChangeCameraArgs()
            {
                roomName = String.Empty;
                userName = String.Empty;
                eqcUserEmail = String.Empty;
                eqcUserPassword = String.Empty;
                eqcApiUrl = String.Empty;
                serial = String.Empty;
            }

            public String roomName { get; set; }
            public String userName { get; set; }
            public String eqcUserEmail { get; set; }
            public String eqcUserPassword { get; set; }
            public String eqcApiUrl { get; set; }
            public String serial { get; set; }
        }

        /// <summary>
        /// Outcome of a job. Each worker first stores RESULT_ERROR_UNKNOWN and overwrites it at
        /// each of its exits, so returning early without a specific code still reports an error.
        /// The completion handlers map the codes to message resources.
        /// </summary>
        private enum ResultCode
        {
            RESULT_SUCCESS = 0,
            RESULT_ERROR_LOGIN,         // ログイン失敗
            RESULT_ERROR_TOKEN,         // トークン更新失敗
            RESULT_ERROR_DEVICEINFO,    // カメラ情報取得失敗
            RESULT_ERROR_EVENTLIST,     // イベント一覧取得失敗
            RESULT_ERROR_LIVEURL,       // ライブ配信URL取得失敗
            RESULT_ERROR_VODURL,        // VOD配信URL取得失敗
            RESULT_ERROR_VODGET,        // VOD再生情報ダウンロード失敗
            RESULT_ERROR_MP4,           // VODファイル生成失敗
            RESULT_ERROR_VOD_NOT_FOUND,   // VODファイルなし
            RESULT_ERROR_UNKNOWN,       // 不明なエラー
        };

        /// <summary>
        /// Returned through e.Result. workerName is taken from the running method's own name, so it
        /// equals the string that workerCompleted switches on. data1 and data2 carry per-job
        /// payloads: device info and token, a refreshed token, an event list, server info with a
        /// file list, or the camera-change arguments.
        /// </summary>
        private class BackgroundWorkerResult
        {
            public String workerName;

            public BackgroundWorkerResult()
            {
                this.workerName = String.Empty;
                this.resultCode = ResultCode.RESULT_SUCCESS;
                this.data1 = null;
                this.data2 = null;
            }

            public ResultCode resultCode { get; set; }
            public object data1 { get; set; }
            public object data2 { get; set; }
        }

        /// <summary>
        /// Runs on the worker thread and calls the routine named in the argument. A name not listed
        /// here runs nothing.
        /// </summary>
        private void workerProcess(object sender, DoWorkEventArgs e)
        {
            string workerName = ((WorkerArgs)e.Argument).workerName;

            try
            {
                switch (workerName)
                {
                    case "changeCameraWorker":
                        changeCameraWorker(sender, e);
                        break;
                    case "getCameraInfoWorker":
                        getCameraInfoWorker(sender, e);
                        break;
                    case "updateAccessTokenWorker":
                        updateAccessTokenWorker(sender, e);
                        break;
                    case "getEventListWorker":
                        getEventListWorker(sender, e);
                        break;
                    case "liveWorker":
                        liveWorker(sender, e);
                        break;
                    case "vodWorker":
                        vodWorker(sender, e);
                        break;
                    case "downloadWorker":
                        downloadWorker(sender, e);
                        break;
                }
            }
            catch (Exception)
            {
                // A worker that throws keeps the result it set first, so its completed handler
                // still runs and shows the error instead of rethrowing on the UI thread.
                ((BackgroundWorkerResult)e.Result).resultCode = ResultCode.RESULT_ERROR_UNKNOWN;
            }
        }

        /// <summary>
        /// Runs back on the UI thread and routes by the name stored in the result. That name comes
        /// from the worker method's own name, so renaming a worker method requires the matching
        /// case here to change too.
        /// </summary>
        private void workerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string workerName = ((BackgroundWorkerResult)e.Result).workerName;

            switch (workerName)
            {
                case "changeCameraWorker":
                    changeCameraWorkerCompleted(sender, e);
                    break;
                case "getCameraInfoWorker":
                    getCameraInfoWorkerCompleted(sender, e);
                    break;
                case "updateAccessTokenWorker":
                    updateAccessTokenWorkerCompleted(sender, e);
                    break;
                case "getEventListWorker":
                    getEventListWorkerCompleted(sender, e);
                    break;
                case "liveWorker":
                    liveWorkerCompleted(sender, e);
                    break;
                case "vodWorker":
                    vodWorkerCompleted(sender, e);
                    break;
                case "downloadWorker":
                    downloadWorkerCompleted(sender, e);
                    break;
            }
        }
        #endregion

        #region changeCamera,getCameraInfo,updateToken

        /// <summary>
        /// Uses a worker of its own because its job is to wait until _worker is idle. The overlay
        /// goes up and the camera is marked disabled at once, which also stops token refreshes
        /// until the new camera is set up. Always returns true.
        /// </summary>
        private bool changeCamera(String roomName, String userName, String userEmail, String userPassword, String serial)
        {
            // Init worker thread...
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += workerProcess;
            worker.RunWorkerCompleted += workerCompleted;

            // Start worker thread
            ChangeCameraArgs args = new ChangeCameraArgs();
            args.workerName = "changeCameraWorker";
            args.roomName = roomName;
            args.userName = userName;
            args.eqcUserEmail = userEmail;
            args.eqcUserPassword = userPassword;
            args.serial = serial;
            worker.RunWorkerAsync(args);

            // UI設定
            _isCameraEnabled = false;
            showProhibitedWindow(true);

            return true;
        }

        /// <summary>
        /// Closes the player, which this background thread queues to the UI. It then polls _worker
        /// every 100 ms until it is idle, so that getCameraInfo, which refuses while _worker is
        /// busy, can start from the completion handler.
        /// </summary>
        private void changeCameraWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            ChangeCameraArgs args = (ChangeCameraArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            closeVideoPlayer();

            while (true)
            {
                if (_worker.IsBusy == false)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }

            // The arguments travel back unchanged for the completion handler.
            response.data1 = args;

            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// Brings the window forward and sets it up for the new camera, with the same steps as
        /// Window_Loaded.
        /// </summary>
        private void changeCameraWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ChangeCameraArgs args = (ChangeCameraArgs)((BackgroundWorkerResult)e.Result).data1;

            // 自身をアクティブにし、前面に表示させる
            MainWindow.Activate();
            MainWindow.Topmost = true;
            MainWindow.Topmost = false;

            initializeWindow(args.roomName, args.userName, args.eqcUserEmail, args.eqcUserPassword, args.serial);

            // eqc情報更新
            if (!String.IsNullOrEmpty(args.serial))
            {
                getCameraInfo(args.eqcUserEmail, args.eqcUserPassword, args.serial);
            }
            else
            {
                showProhibitedWindow(true);
                showPopupMessage(POPUP_MESSAGE_TYPE.WARNING, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.NO_CLOSE, util.getStringFromResource("string_error_no_camera"));
            }
        }

        //----------------------------------------

        private bool getCameraInfo(String userEmail, String userPassword, String serial)
        {
            // Starts the login and camera lookup. While another job runs it returns false and
            // shows nothing. Otherwise the progress ring and overlay stay up until the completion
            // handler or a following job clears them.
            if (_worker.IsBusy)
            {
                return false;
            }

            GetCameraInfoArgs args = new GetCameraInfoArgs();
            args.workerName = "getCameraInfoWorker";
            args.userInfo.userEmail = userEmail;
            args.userInfo.userPassword = userPassword;
            args.cameraSerial = serial;

            showProgressRing(true, util.getStringFromResource("string_progress_get_camera_info"));
            showProhibitedWindow(true);

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Logs in with the given credentials, then searches the device list for the given serial.
        /// A failed login stops before the lookup. On success both the device and the token go to
        /// the completion handler.
        /// </summary>
        private void getCameraInfoWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            GetCameraInfoArgs args = (GetCameraInfoArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // ログイン
            Token token = new Token();
            if (!_eqcAccess.api_login(args.userInfo, ref token))
            {
                response.resultCode = ResultCode.RESULT_ERROR_LOGIN;
                return;
            }

            // 指定のカメラがあるかチェック
            DeviceInfo deviceInfo = new DeviceInfo();
            if (!_eqcAccess.api_deviceList(token.accessToken, args.cameraSerial, ref deviceInfo))
            {
                response.resultCode = ResultCode.RESULT_ERROR_DEVICEINFO;
                return;
            }

            response.data1 = deviceInfo;
            response.data2 = token;
            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// Adopts the device and token, then checks the contract and plan. A live-only plan ends
        /// here with the window unblocked. Otherwise the date list is built and its first entry
        /// selected, which starts the event fetch, and the ring and overlay stay until that fetch
        /// completes. Any failure leaves the window blocked behind a popup that clicks do not
        /// close.
        /// </summary>
        private void getCameraInfoWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;

            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    _deviceInfo = (DeviceInfo)result.data1;
                    _token = (Token)result.data2;

                    // 契約中でなければエラーにする
                    if (_deviceInfo.contractStatus != "running")
                    {
                        // Only the contract status running passes; any other value shows the
                        // expired-contract message.
                        message = util.getStringFromResource("string_error_contract_expired"); ;
                    }
                    else if (_deviceInfo.plan == null)
                    {
                        message = util.getStringFromResource("string_error_plan_invalid"); ;
                    }
                    else
                    {
                        // プラン情報
                        _isLivePlan = _deviceInfo.plan.isLivePlan;
                        // The layout depends on _isLivePlan, so the plan is read just before.
                        setMainWindowLayout();

                        if (_isLivePlan)
                        {
                            // ライブ再生プランはここで終わり
                            showProgressRing(false);
                            showProhibitedWindow(false);
                        }
                        else
                        {
                            // イベント履歴
                            refreshEventDateList();
                            // Selecting index 0 raises the date combo's SelectionChanged, which
                            // starts getEventList. _worker no longer reports busy inside this
                            // completion handler, so that start is accepted.
                            selectEventDate(0);
                        }
                        success = true;
                    }
                    break;

                case ResultCode.RESULT_ERROR_LOGIN:
                    message = util.getStringFromResource("string_error_login");
                    success = false;
                    break;

                case ResultCode.RESULT_ERROR_DEVICEINFO:
                    message = util.getStringFromResource("string_error_get_camera_info");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (success)
            {
                _isCameraEnabled = true;
                return;
            }

            _isCameraEnabled = false;

            showProgressRing(false);
            showProhibitedWindow(true);
            showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.NO_CLOSE, message);
            _logger.Error(message);
        }

        /// <summary>
        /// Starts a token refresh. While another job runs it returns false, and a later timer tick
        /// retries because the token's age is still over the limit.
        /// </summary>
        private bool updateAccessToken(EQCUserInfo eqcUserInfo, Token token)
        {
            if (_worker.IsBusy)
            {
                return false;
            }

            UpdateAccessTokenArgs args = new UpdateAccessTokenArgs();
            args.workerName = "updateAccessTokenWorker";
            args.eqcUserInfo = eqcUserInfo;
            args.token = token;

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Tries the refresh token first and falls back to a full login with the stored email and
        /// password when that fails. Only a failed login is reported as an error.
        /// </summary>
        private void updateAccessTokenWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            UpdateAccessTokenArgs args = (UpdateAccessTokenArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // リフレッシュトークン
            Token token = new Token();
            token.refreshToken = args.token.refreshToken;

            // アクセストークン 更新
            if (!_eqcAccess.api_token(ref token))
            {
                // 失敗した場合は取得
                if (!_eqcAccess.api_login(args.eqcUserInfo, ref token))
                {
                    response.resultCode = ResultCode.RESULT_ERROR_LOGIN;
                    return;
                }
            }

            response.data1 = token;
            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// A successful refresh replaces _token. A failure disables the camera and blocks the
        /// window behind a popup that clicks do not close, which also stops further refresh
        /// attempts.
        /// </summary>
        private void updateAccessTokenWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;

            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    _token = (Token)result.data1;
                    success = true;
                    break;

                case ResultCode.RESULT_ERROR_LOGIN:
                    message = util.getStringFromResource("string_error_login");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (success)
            {
                _isCameraEnabled = true;
                return;
            }

            _isCameraEnabled = false;

            showProgressRing(false);
            showProhibitedWindow(true);
            showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.NO_CLOSE, message);
            _logger.Error(message);
        }

        // 定期的にトークン更新して30分でLOGOUTさせないための処理
        private void procUpdateAccessTokenTimer(object sender, EventArgs e)
        {
            // Runs every minute and does nothing until a camera is enabled. A refresh starts only
            // when a refresh token exists and the token is older than 30 minutes. With refreshDate
            // at 10:00, the 10:30 tick is exactly 30 minutes and is skipped, and the 10:31 tick
            // starts the refresh.
            if (!_isCameraEnabled)
            {
                return;
            }

            // TimeSpan
            TimeSpan sp = DateTime.Now - _token.refreshDate;

            if (!String.IsNullOrEmpty(_token.refreshToken) && sp.TotalMilliseconds > TIME_INTERVAL_MS_REFRESH_TOKEN)
            {
                updateAccessToken(_eqcUserInfo, _token);
            }
        }

        #endregion

        #region getEventList

        /// <summary>
        /// Starts the event fetch for since to until, and returns false while another job runs. The
        /// progress ring and overlay stay until the completion handler.
        /// </summary>
        private bool getEventList(String accessToken, String deviceId, DateTime since, DateTime until)
        {
            if (_worker.IsBusy)
            {
                return false;
            }

            EventListArgs args = new EventListArgs();
            args.workerName = "getEventListWorker";
            args.accessToken = accessToken;
            args.since = since;
            args.until = until;
            args.deviceId = deviceId;

            showProgressRing(true);
            showProhibitedWindow(true);

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Fetches events in six-hour slices. A day from 00:00 to 00:00 becomes 00–06, 06–12, 12–18
        /// and 18–24: four calls, with a 100 ms pause after each. Any failed slice fails the whole
        /// fetch. The do-while runs at least once, even when since is not before until.
        /// </summary>
        private void getEventListWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            EventListArgs args = (EventListArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // 6時間ごとにループして取得する。
            List<EventData> eventListTmp = new List<EventData>();
            List<EventData> latestData = new List<EventData>();

            DateTime sinceTime = args.since;
            // The first slice ends six hours after since or at until, whichever is earlier.
            DateTime untilTime = ((args.since.AddHours(6.0)) < args.until) ? args.since.AddHours(6.0) : args.until;

            do
            {
                if (!_eqcAccess.api_eventList(args.accessToken, args.deviceId, sinceTime, untilTime, ref latestData))
                {
                    response.resultCode = ResultCode.RESULT_ERROR_EVENTLIST;
                    return;
                }

                // 先頭に挿入していくので新しい区間が前になる
                eventListTmp.InsertRange(0, latestData);

                sinceTime = untilTime;
                // Each later slice starts where the last one ended and is capped at until, so the
                // loop ends once sinceTime reaches until.
                untilTime = (sinceTime.AddHours(6.0) < args.until) ? sinceTime.AddHours(6.0) : args.until;

                // APIへの連続アクセスを避けるため少し待つ
                System.Threading.Thread.Sleep(100);
            }
            while (sinceTime < args.until);

            // GC
            latestData = null;

            response.data1 = eventListTmp;
            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// Stores the full list, shows the filtered rows and re-evaluates the download button,
        /// which stays hidden because the new list has no selection. The overlay is lifted on every
        /// outcome, and failures show in an auto-closing popup.
        /// </summary>
        private void getEventListWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;

            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    _eventList = (List<EventData>)result.data1;
                    refreshEventList(_eventList);

                    // ダウンロードボタンの表示更新
                    visibleDownloadButton();

                    success = true;
                    break;

                case ResultCode.RESULT_ERROR_EVENTLIST:
                    message = util.getStringFromResource("string_error_get_event_info");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (!success)
            {
                showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.AUTO_CLOSE, message);
                _logger.Error(message);
            }

            showProgressRing(false);
            showProhibitedWindow(false);
        }

        #endregion

        #region startLive、playLive、timerStopLive

        /// <summary>
        /// Starts fetching the live stream address. PREPARE_LIVE is set before the redraws, so the
        /// play bar, clock and live mark are hidden while preparing. OnMediaOpened later turns this
        /// state into PLAY_LIVE.
        /// </summary>
        private bool startLive(String accessToken, String deviceId)
        {
            if (_worker.IsBusy)
            {
                return false;
            }

            LiveArgs args = new LiveArgs();
            args.workerName = "liveWorker";
            args.accessToken = accessToken;
            args.deviceId = deviceId;

            _playerStatus = PlayerStatus.PREPARE_LIVE;
            closeVideoPlayer();
            visiblePlayBar();
            visiblePlayTime();
            visibleLiveMark();

            showMessage(String.Empty);
            showVideoInfo(String.Empty);
            showProgressRing(true, util.getStringFromResource("string_progress_live"));
            showProhibitedWindow(true);

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Asks the API for the live server and application name of the device.
        /// </summary>
        private void liveWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            LiveArgs args = (LiveArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // URL取得
            ServerInfo serverInfo = new ServerInfo();
            if (!_eqcAccess.api_liveUrl(args.accessToken, args.deviceId, ref serverInfo))
            {
                response.resultCode = ResultCode.RESULT_ERROR_LIVEURL;
                return;
            }

            response.data1 = serverInfo;
            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// On success the stream is opened, and the ring and overlay then stay until OnMediaOpened
        /// or OnMediaFailed clears them. On failure the player returns to IDLE and the window is
        /// unblocked.
        /// </summary>
        private void liveWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;
            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    _serverInfo = (ServerInfo)result.data1;
                    // The current volume is applied before the new source starts.
                    videoPlayer.Volume = _volume;
                    playLive(_token.accessToken, _deviceInfo.deviceId, _serverInfo.liveServer, _serverInfo.liveAppname);
                    success = true;
                    break;

                case ResultCode.RESULT_ERROR_LIVEURL:
                    message = util.getStringFromResource("string_error_network_error");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (!success)
            {
                _playerStatus = PlayerStatus.IDLE;

                showProgressRing(false);
                showProhibitedWindow(false);
                showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.AUTO_CLOSE, message);
                _logger.Error(message);
            }
        }

        /// <summary>
        /// Fills LIVE_URL, with the token and device id in the query string, and starts playback.
        /// OnMediaOpened follows when the stream opens.
        /// </summary>
        private void playLive(String accessToken, String deviceId, String server, String app)
        {
            string url = String.Format(LIVE_URL, server, app, deviceId, accessToken, deviceId);

            videoPlayer.Source = new Uri(url);
            videoPlayer.Play();
        }

        /// <summary>
        /// One-shot live timeout. It stops its own timer, stops playback through the stop button
        /// handler, which does not use its arguments, and tells the user in a popup that closes on
        /// a click.
        /// </summary>
        private void procStopLiveTimer(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            buttonStop_Click(null, null);
            showPopupMessage(POPUP_MESSAGE_TYPE.INFORMATION, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.TOUCH_CLOSE, util.getStringFromResource("string_stop_live_video"));
        }

        /// <summary>
        /// The live timeout runs only while a live stream is preparing or playing. Every other
        /// state, a paused live stream included, stops it.
        /// </summary>
        private void ctrlStopLiveTimer()
        {
            switch (this._playerStatus)
            {
                case PlayerStatus.PREPARE_LIVE:
                case PlayerStatus.PLAY_LIVE:
                    timerStopLive.Start();
                    break;
                default:
                    timerStopLive.Stop();
                    break;
            }
        }

        #endregion

        #region startVod、playVod

        /// <summary>
        /// Starts fetching the VOD server and file list for since to until, and returns false while
        /// another job runs. PREPARE_VOD is set before the redraws, and OnMediaOpened later turns
        /// it into PLAY_VOD.
        /// </summary>
        private bool startVod(String accessToken, String deviceId, DateTime since, DateTime until)
        {
            if (_worker.IsBusy)
            {
                return false;
            }

            VodArgs args = new VodArgs();
            args.workerName = "vodWorker";
            args.since = since;
            args.until = until;
            args.accessToken = accessToken;
            args.deviceId = deviceId;

            _playerStatus = PlayerStatus.PREPARE_VOD;
            closeVideoPlayer();
            visiblePlayBar();
            visiblePlayTime();
            visibleLiveMark();

            showMessage(String.Empty);
            showVideoInfo(String.Empty);
            showProgressRing(true, util.getStringFromResource("string_progress_vod"));
            showProhibitedWindow(true);

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Gets the VOD server, then the list of recorded files covering the range. Each failure
        /// ends the job with its own code.
        /// </summary>
        private void vodWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            VodArgs args = (VodArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // URL取得
            ServerInfo serverInfo = new ServerInfo();
            if (!_eqcAccess.api_vodUrl(args.accessToken, args.deviceId, ref serverInfo))
            {
                response.resultCode = ResultCode.RESULT_ERROR_VODURL;
                return;
            }

            // 再生情報取得
            VodFileList fileList = new VodFileList();
            if (!_eqcAccess.api_vodGet(args.accessToken, args.deviceId, args.since, args.until, ref fileList))
            {
                response.resultCode = ResultCode.RESULT_ERROR_VODGET;
                return;
            }

            response.data1 = serverInfo;
            response.data2 = fileList;
            response.resultCode = ResultCode.RESULT_SUCCESS;
        }

        /// <summary>
        /// Adopts the server and file list, then plays the first file. The first file's server
        /// replaces the one from the URL call. An empty list makes playVod return false, which
        /// shows an error. On failure the player returns to IDLE and the window is unblocked.
        /// </summary>
        private void vodWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;
            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    _serverInfo = (ServerInfo)result.data1;
                    _vodFileList = (VodFileList)result.data2;

                    if (_vodFileList.filelist.Count > 0)
                    {
                        _serverInfo.vodServer = _vodFileList.filelist[0].server;
                    }
                    // Takes the total from the file list; playVod(0) then replaces it with the sum
                    // of the individual file durations.
                    _vodTotalDuration = _vodFileList.duration;

                    if (!playVod(0))
                    {
                        message = util.getStringFromResource("string_error_play_vod");
                        success = false;
                    }
                    else
                    {
                        // Sliderの時間設定
                        slider_play.Value = 0;

                        // ポーズボタンの表示更新
                        visiblePlayPauseButton();

                        success = true;
                    }
                    break;

                case ResultCode.RESULT_ERROR_VODURL:
                    message = util.getStringFromResource("string_error_network_error");
                    success = false;
                    break;

                case ResultCode.RESULT_ERROR_VODGET:
                    message = util.getStringFromResource("string_error_network_error");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (!success)
            {
                _playerStatus = PlayerStatus.IDLE;

                showProgressRing(false);
                showProhibitedWindow(false);
                showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.AUTO_CLOSE, message);
                _logger.Error(message);
            }
        }

        /// <summary>
        /// Loads file playIndex into the player. Starting at index 0 also resets the slider maximum
        /// to the summed file durations: files of 60000, 45000 and 30000 ms give a maximum of
        /// 135000. Returns false only for an empty list.
        /// </summary>
        private bool playVod(int playIndex)
        {
            if (_vodFileList.filelist.Count == 0)
            {
                return false;
            }

            // 初回のみ
            if (playIndex == 0)
            {
                // アップデートカウンタの設定
                _vodTotalDuration = getVodTotalDuration();
                slider_play.Maximum = _vodTotalDuration;
            }

            _vodPlayIndex = playIndex;

            // The file name is appended to the device id in the path, and the token and device id
            // go in the query string.
            string url = String.Format(VOD_URL,
                                        _serverInfo.vodServer,
                                        _serverInfo.vodAppname,
                                        _deviceInfo.deviceId,
                                        _vodFileList.filelist[_vodPlayIndex].filename,
                                        _token.accessToken,
                                        _deviceInfo.deviceId);

            videoPlayer.Source = new Uri(url);
            videoPlayer.Play();

            return true;
        }

        /// <summary>
        /// Returns the total milliseconds of the files before index, which is where that file
        /// starts on the slider. With durations 60000, 45000 and 30000, index 0 gives 0, index 2
        /// gives 105000, and any index at or past the count gives 135000.
        /// </summary>
        private long getVodDuration(int index)
        {
            long duration = 0;

            for (int i = 0; i < _vodFileList.filelist.Count; i++)
            {
                if (i >= index)
                {
                    break;
                }
                duration += _vodFileList.filelist[i].duration;
            }

            return duration;
        }

        /// <summary>
        /// The whole clip length equals the start position of the index just past the last file.
        /// </summary>
        private long getVodTotalDuration()
        {
            return getVodDuration(_vodFileList.filelist.Count);
        }

        #endregion

        #region startDownload

        /// <summary>
        /// Starts a download of duration milliseconds beginning at since, and returns false while
        /// another job runs.
        /// </summary>
        private bool startDownload(String accessToken, String deviceId, DateTime since, long duration)
        {
            if (_worker.IsBusy)
            {
                return false;
            }

            DownloadArgs args = new DownloadArgs();
            args.workerName = "downloadWorker";
            args.accessToken = accessToken;
            args.deviceId = deviceId;
            args.since = since;
            args.duration = duration;

            showProgressRing(true, util.getStringFromResource("string_progress_download"));
            showProhibitedWindow(true);

            _worker.RunWorkerAsync(args);

            return true;
        }

        /// <summary>
        /// Asks for the files covering the range, downloads each into the temp folder, then joins
        /// and trims them into one MP4. Files that fail to download are skipped. If none arrives
        /// the result is RESULT_ERROR_VOD_NOT_FOUND, a failed join or copy gives RESULT_ERROR_MP4,
        /// and a failed list request gives RESULT_ERROR_VODGET.
        /// </summary>
        private void downloadWorker(object sender, DoWorkEventArgs e)
        {
            ResultCode resultCode = ResultCode.RESULT_ERROR_UNKNOWN;

            // 引数受け取り
            DownloadArgs args = (DownloadArgs)e.Argument;

            // 戻り値
            BackgroundWorkerResult response = new BackgroundWorkerResult();
            response.workerName = MethodBase.GetCurrentMethod().Name;
            response.resultCode = resultCode;
            e.Result = response;

            // ビデオファイルダウンロード
            if (_eqcAccess.api_vodGet(args.accessToken, args.deviceId, args.since, args.duration, ref _downloadFileList))
            {
                List<string> mp4List = new List<String>();

                foreach (VodFileData elem in _downloadFileList.filelist)
                {
                    string remoteFile = elem.filename;
                    // Blob address: storage path, container and device id, then the file name,
                    // with the access signature as the query string.
                    string requestUri = _downloadFileList.path + "/" + _downloadFileList.container + "/" + _deviceInfo.deviceId + remoteFile + "?" + _downloadFileList.signature;
                    string filename = remoteFile.Substring(10);           // 先頭10文字を除外する。
                    string outputFile = Path.Combine(_tempPath, filename);
                    // A name whose full path falls outside the temp folder, such as one climbing
                    // up with .., is logged and skipped.
                    if (!isInsideFolder(_tempPath, outputFile))
                    {
                        _logger.Error("ダウンロードファイル名不正:" + filename);
                        continue;
                    }
                    if (downloadFromBlob(requestUri, outputFile))
                    {
                        mp4List.Add(filename);
                    }
                }

                if (mp4List.Count == 0)
                {
                    response.resultCode = ResultCode.RESULT_ERROR_VOD_NOT_FOUND;
                    return;
                }

                // The offset and duration from the list tell ffmpeg where to cut the joined file.
                if (createDownloadMP4(args.since, mp4List, _downloadFileList.offset, _downloadFileList.duration))
                {
                    response.resultCode = ResultCode.RESULT_SUCCESS;
                    return;
                }

                response.resultCode = ResultCode.RESULT_ERROR_MP4;
                return;
            }

            response.resultCode = ResultCode.RESULT_ERROR_VODGET;
        }

        /// <summary>
        /// Shows a short success note at the bottom left, or an error popup, and always unblocks
        /// the window.
        /// </summary>
        private void downloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = (BackgroundWorkerResult)e.Result;
            bool success = false;
            string message = String.Empty;

            switch (result.resultCode)
            {
                case ResultCode.RESULT_SUCCESS:
                    showPopupMessage(POPUP_MESSAGE_TYPE.INFORMATION, POPUP_MESSAGE_POSITION.BOTTOM_LEFT, POPUP_MESSAGE_MODE.AUTO_CLOSE, util.getStringFromResource("string_success_download"));
                    success = true;
                    break;

                case ResultCode.RESULT_ERROR_VODGET:
                    message = util.getStringFromResource("string_error_network_error");
                    success = false;
                    break;

                case ResultCode.RESULT_ERROR_MP4:
                    message = util.getStringFromResource("string_error_download");
                    success = false;
                    break;

                case ResultCode.RESULT_ERROR_VOD_NOT_FOUND:
                    message = util.getStringFromResource("string_error_vod_not_found");
                    success = false;
                    break;

                default:
                    message = util.getStringFromResource("string_error_unknown");
                    success = false;
                    break;
            }

            if (!success)
            {
                showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.AUTO_CLOSE, message);
                _logger.Error(message);
            }

            showProgressRing(false);
            showProhibitedWindow(false);
        }

        /// <summary>
        /// Compares full paths, and adds one trailing separator to the base so a sibling folder
        /// with the same prefix does not match. With base C:\a\temp, C:\a\temp2\x.mp4 fails and
        /// C:\a\temp\x.mp4 passes. Case is ignored, and any path that cannot be resolved returns
        /// false.
        /// </summary>
        private bool isInsideFolder(string baseFolder, string path)
        {
            try
            {
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads url into outFile. Any error is logged and returns false, so one failed file
        /// does not stop the rest.
        /// </summary>
        private bool downloadFromBlob(string url, string outFile)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(url, outFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("ダウンロードエラー:" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Joins the downloaded files with ffmpeg, trims the result and copies it to the user's
        /// Downloads folder. It returns true only after the copy succeeds, and any exception is
        /// logged and returns false. The finally block clears the temp folder whatever happens.
        /// </summary>
        private bool createDownloadMP4(DateTime datetime, List<string> listMp4,long offset, long duration)
        {
            bool ret = false;

            // ffmpeg用リストファイル生成
            string outputListFile = Path.Combine(_tempPath, UNION_LIST_FILE);

            try
            {
                if (listMp4.Count > 0)
                {
                    // The list is overwritten each time and names the files relative to _tempPath,
                    // which is ffmpeg's working directory.
                    StreamWriter sw = new StreamWriter(outputListFile, false);

                    foreach (string mp4file in listMp4)
                    {
                        sw.WriteLine("file " + mp4file);
                    }
                    sw.Close();

                    // First pass: the concat demuxer joins the listed files into union.mp4 without
                    // re-encoding, and -y overwrites any earlier output.
                    string arguments = string.Format("-f concat -i {0} -c copy {1} -y", UNION_LIST_FILE, UNION_MP4);

                    Process process = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = _startupPath + "\\ffmpeg.exe";
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.Arguments = arguments;
                    processStartInfo.WorkingDirectory = _tempPath;

                    process.StartInfo = processStartInfo;
                    process.Start();
                    // WaitForExit blocks the worker thread, not the UI, until ffmpeg finishes,
                    // because the second pass reads union.mp4.
                    process.WaitForExit();
                    process.Dispose();

                    // ffmpeg -ss 90 -t 240 -i input.mp4 -vcodec copy -acodec copy output.mp4
                    arguments = string.Format("-ss {0} -t {1} -i {2}  -c copy {3} -y", offset / 1000, duration / 1000, UNION_MP4, CUT_OUT_MP4);

                    // Second pass: integer division turns the millisecond offset and duration into
                    // whole seconds, so 61500 ms starts the cut at 61 seconds, and the streams are
                    // copied into cut.mp4.
                    process = new Process();
                    processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = _startupPath + "\\ffmpeg.exe";
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.Arguments = arguments;
                    processStartInfo.WorkingDirectory = _tempPath;

                    process.StartInfo = processStartInfo;
                    process.Start();
                    process.WaitForExit();
                    process.Dispose();

                    // ダウンロードフォルダをシェルから取得する
                    var shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                    // The Downloads folder is resolved through the Windows shell namespace
                    // shell:Downloads.
                    dynamic downloads = ((dynamic)shell).Namespace("shell:Downloads");
                    string dlpath = downloads.Self.Path;

                    // The file is named room_user_ plus the clip start as yyyyMMddHHmmss, and an
                    // existing file with that name is overwritten.
                    string downloadFile = _userInfo.roomName
                                          + "_"
                                          + _userInfo.userName
                                          + "_" + datetime.ToString("yyyyMMddHHmmss")
                                          + ".mp4";
                    string destFile = System.IO.Path.Combine(dlpath, downloadFile);
                    File.Copy(System.IO.Path.Combine(_tempPath, CUT_OUT_MP4), destFile, true);

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ダウンロードファイル生成エラー:" + ex.Message);
            }
            finally
            {
                try
                {
                    // Deletes every MP4 in the temp folder and the list file. Errors here are
                    // ignored so that they cannot change the result.
                    foreach (string mp4file in Directory.GetFiles(_tempPath, "*.mp4"))
                    {
                        File.Delete(mp4file);
                    }
                    File.Delete(outputListFile);
                }
                catch
                {
                }
            }

            return ret;
        }

        #endregion

        #region visibleLiveMark、visiblePlayTime、visiblePlayPauseButton、visibleDownloadButton、visibleSmallLargeWindowButton、visibleVolumeButton、visiblePlayer、visiblePlayBar

        // LIVEマークの表示
        private void visibleLiveMark()
        {
            // Shows the LIVE badge only in PLAY_LIVE. Like the other helpers here, it returns at
            // once while closing, and off the UI thread it queues itself with BeginInvoke instead
            // of waiting.
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                switch (_playerStatus)
                {
                    case PlayerStatus.PLAY_LIVE:
                        border_live_mark.Visibility = System.Windows.Visibility.Visible;
                        label_live_mark.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        border_live_mark.Visibility = System.Windows.Visibility.Hidden;
                        label_live_mark.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(visibleLiveMark));
            }
        }

        // 経過/現在時間の表示
        private void visiblePlayTime()
        {
            // Shows the clock only while a live or VOD stream is playing.
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                switch (this._playerStatus)
                {
                    case PlayerStatus.PLAY_LIVE:
                    case PlayerStatus.PLAY_VOD:
                        border_vod_playtime.Visibility = System.Windows.Visibility.Visible;
                        label_vod_play_datetime.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        border_vod_playtime.Visibility = System.Windows.Visibility.Hidden;
                        label_vod_play_datetime.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(visiblePlayTime));
            }
        }
        
        // ポーズボタンの表示更新
        private void visiblePlayPauseButton()
        {
            // Chooses one of three control layouts: pause and stop while playing, play and stop
            // while paused, and otherwise a placeholder label in place of all three buttons.
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                switch (this._playerStatus)
                {
                    case PlayerStatus.PLAY_LIVE:
                    case PlayerStatus.PLAY_VOD:
                        label_dummy.Visibility = System.Windows.Visibility.Collapsed;
                        button_play.Visibility = System.Windows.Visibility.Collapsed;
                        button_pause.Visibility = System.Windows.Visibility.Visible;
                        button_stop.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case PlayerStatus.PAUSE_LIVE:
                    case PlayerStatus.PAUSE_VOD:
                        label_dummy.Visibility = System.Windows.Visibility.Collapsed;
                        button_play.Visibility = System.Windows.Visibility.Visible;
                        button_pause.Visibility = System.Windows.Visibility.Collapsed;
                        button_stop.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        label_dummy.Visibility = System.Windows.Visibility.Visible;
                        button_play.Visibility = System.Windows.Visibility.Collapsed;
                        button_pause.Visibility = System.Windows.Visibility.Collapsed;
                        button_stop.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(visiblePlayPauseButton));
            }
        }

        // ダウンロードボタンの表示更新
        private void visibleDownloadButton()
        {
            // Has no dispatcher check, so it has to run on the UI thread. The button shows only
            // when the list has rows and one of them is selected.
            if (listview_event.Items.Count > 0 && listview_event.SelectedIndex != -1)
            {
                button_download.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                button_download.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        // 全画面ボタンの表示更新
        private void visibleSmallLargeWindowButton()
        {
            // Shows the enter-full-screen button in the normal layout and the exit button in full
            // screen.
            if (_isNormalWindowSize)
            {
                button_fullscreen.Visibility = System.Windows.Visibility.Visible;
                button_fullscreen_exit.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                button_fullscreen.Visibility = System.Windows.Visibility.Collapsed;
                button_fullscreen_exit.Visibility = System.Windows.Visibility.Visible;
            }
        }

        // 音量ボタンの状態更新
        private void visibleVolumeButton()
        {
            // Picks the volume icon: exactly 0 shows muted, above 0 and below 0.5 the lower icon,
            // and 0.5 or more the higher one. So 0.3 shows the lower icon and 0.5 the higher.
            if (_volume == MUTE_VOLUME)
            {
                button_volume_off.Visibility = System.Windows.Visibility.Visible;
                button_volume_down.Visibility = System.Windows.Visibility.Collapsed;
                button_volume_up.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (_volume > MUTE_VOLUME && _volume < 0.5)
            {
                button_volume_off.Visibility = System.Windows.Visibility.Collapsed;
                button_volume_down.Visibility = System.Windows.Visibility.Visible;
                button_volume_up.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                button_volume_off.Visibility = System.Windows.Visibility.Collapsed;
                button_volume_down.Visibility = System.Windows.Visibility.Collapsed;
                button_volume_up.Visibility = System.Windows.Visibility.Visible;
            }
        }

        // プレーヤーの表示更新
        private void visiblePlayer()
        {
            // Shows the video surface only while the player reports that it is playing. Off the UI
            // thread it waits through Invoke instead of queueing.
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                this.videoPlayer.Visibility = this.videoPlayer.IsPlaying ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(visiblePlayer));
            }
        }

        // 再生バーの表示更新
        private void visiblePlayBar()
        {
            // The play slider appears only during VOD playback, since a live stream has no seek
            // range.
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                switch (this._playerStatus)
                {
                    case PlayerStatus.PLAY_VOD:
                        slider_play.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        slider_play.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(visiblePlayBar));
            }
        }

        #endregion

        #region showProgressRing、showProhibitedWindow、setMainWindowLayout、setPlayTime、setVolume、setVideoTitle、showMessage、showVideoInfo、showPopupMessage、hidePopupMessage、popupMessage_Completed

        /// <summary>
        /// Shows or hides the busy ring with an optional caption. From a worker thread it runs
        /// synchronously through Invoke.
        /// </summary>
        private void showProgressRing(bool show, string message = "")
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (show)
                {
                    waiting_image.IsActive = true;
                    waiting_image.Visibility = System.Windows.Visibility.Visible;
                    label_progress.Visibility = System.Windows.Visibility.Visible;
                    label_progress.Content = message;
                }
                else
                {
                    waiting_image.IsActive = false;
                    waiting_image.Visibility = System.Windows.Visibility.Collapsed;
                    label_progress.Visibility = System.Windows.Visibility.Collapsed;
                    label_progress.Content = String.Empty;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action<bool, string>(showProgressRing), new object[] { show, message });
            }
        }

        /// <summary>
        /// The overlay covers the controls and blocks input while a job runs or while the camera
        /// cannot be used.
        /// </summary>
        private void showProhibitedWindow(bool show)
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (show)
                {
                    overlay_window.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    overlay_window.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action<bool>(showProhibitedWindow), new object[] { show });
            }
        }

        /// <summary>
        /// Applies the full-screen or normal layout, then sizes the side panel by plan. Entering
        /// full screen saves the current WindowState and maximizes without a border, and leaving it
        /// restores the saved state. The plan block runs last, so columns 4 and 5 end up decided by
        /// _isLivePlan alone, and a live-only plan also hides row 4.
        /// </summary>
        private void setMainWindowLayout()
        {
            if (_isNormalWindowSize)
            {
                this.MainGridCol4.Width = new GridLength(MAIN_GRID_COL_4_WIDTH, GridUnitType.Pixel);
                this.MainGridCol5.Width = new GridLength(MAIN_GRID_COL_5_WIDTH, GridUnitType.Pixel);
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = this.prevWindowState;
            }
            else
            {
                this.MainGridCol4.Width = new GridLength(0, GridUnitType.Pixel);
                this.MainGridCol5.Width = new GridLength(0, GridUnitType.Pixel);
                this.prevWindowState = this.WindowState;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
            }

            if (_isLivePlan)
            {
                this.MainGridCol4.Width = new GridLength(0, GridUnitType.Pixel);
                this.MainGridCol5.Width = new GridLength(0, GridUnitType.Pixel);
                this.MainGridRow4.Height = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                this.MainGridCol4.Width = new GridLength(MAIN_GRID_COL_4_WIDTH, GridUnitType.Pixel);
                this.MainGridCol5.Width = new GridLength(MAIN_GRID_COL_5_WIDTH, GridUnitType.Pixel);
                this.MainGridRow4.Height = new GridLength(MAIN_GRID_ROW_4_WIDTH, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Updates the clock label. For VOD it adds the player position to the current file's
        /// timestamp in milliseconds: the position is in 100-nanosecond units, so dividing by 10000
        /// gives milliseconds, and the sum is divided by 1000 for the Unix-seconds conversion. For
        /// live it shows the local time now. Other states leave the label unchanged.
        /// </summary>
        private void setPlayTime()
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (_playerStatus == PlayerStatus.PLAY_VOD)
                {
                    if (_vodFileList.filelist.Count > 0 && _vodFileList.filelist.Count > _vodPlayIndex)
                    {
                        // For example, a timestamp of 5000 ms and a position of 30,000,000 units,
                        // three seconds, give 8000 ms and then 8 seconds.
                        long playtime = _vodFileList.filelist[_vodPlayIndex].timestamp + videoPlayer.MediaPosition / 10000L;
                        playtime = playtime / 1000L;
                        
                        label_vod_play_datetime.Content = EQCViewer.Common.util.UnixTimeStampToDateTime(playtime).ToLocalTime().ToString("yyyy年MM月dd日 HH:mm:ss");
                    }
                    else
                    {
                        label_vod_play_datetime.Content = DEFAULT_VOD_DATETIME;
                    }
                }
                else if (_playerStatus == PlayerStatus.PLAY_LIVE)
                {
                    label_vod_play_datetime.Content = DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss");
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(setPlayTime));
            }
        }

        /// <summary>
        /// Sets only the slider, whose ValueChanged handler applies the level to the player.
        /// </summary>
        private void setVolume(double value)
        {
            slider_volume.Value = value;
        }

        /// <summary>
        /// The serial is added in parentheses when one is known.
        /// </summary>
        private void setVideoTitle(String roomName, String userName, String serial)
        {
            if (!String.IsNullOrEmpty(serial))
            {
                label_camera_user.Content = String.Format("{0} {1}({2})", roomName, userName, serial);
            }
            else
            {
                label_camera_user.Content = String.Format("{0} {1}", roomName, userName);
            }
        }

        private void showMessage(string message)
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                label_message.Content = message;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(showMessage), new object[] { message });
            }
        }

        /// <summary>
        /// Sets the caption over the video and starts the fade storyboard from the text block's
        /// resources again.
        /// </summary>
        private void showVideoInfo(string message)
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                textBlock_videoInfo.Text = message;
                Storyboard storyboard = (Storyboard)this.textBlock_videoInfo.Resources["fadeStoryboard"];
                storyboard.Begin();
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(showVideoInfo), new object[] { message });
            }
        }

        /// <summary>
        /// Shows a popup at the given position, colored by type, and stores the mode for the click
        /// handlers. NO_CLOSE and TOUCH_CLOSE only fade in, so the popup stays until hidden, while
        /// AUTO_CLOSE plays the fade-in-and-out storyboard. Off the UI thread it runs synchronously
        /// through Invoke.
        /// </summary>
        private void showPopupMessage(POPUP_MESSAGE_TYPE type, POPUP_MESSAGE_POSITION position, POPUP_MESSAGE_MODE mode, string message)
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                string resource = "fadeinoutStoryboard";
                Brush brush = (Brush)Application.Current.FindResource("BrushInfoPopup");

                // 座標
                _popupMessageMode = mode;
                switch (position)
                {
                    case POPUP_MESSAGE_POSITION.TOP_LEFT:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Left;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Top;
                        break;

                    case POPUP_MESSAGE_POSITION.TOP_RIGHT:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Right;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Top;
                        break;

                    case POPUP_MESSAGE_POSITION.BOTTOM_LEFT:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Left;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case POPUP_MESSAGE_POSITION.BOTTOM_RIGHT:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Right;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case POPUP_MESSAGE_POSITION.CENTER:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Center;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Center;
                        break;

                    default:
                        this.border_popup_message.HorizontalAlignment = HorizontalAlignment.Center;
                        this.border_popup_message.VerticalAlignment = VerticalAlignment.Center;
                        break;
                }

                // モード別アニメーション設定
                switch (mode)
                {
                    case POPUP_MESSAGE_MODE.NO_CLOSE:
                        resource = "fadeinStoryboard";
                        break;

                    case POPUP_MESSAGE_MODE.TOUCH_CLOSE:
                        resource = "fadeinStoryboard";
                        break;

                    case POPUP_MESSAGE_MODE.AUTO_CLOSE:
                        resource = "fadeinoutStoryboard";
                        break;

                    default:
                        resource = "fadeinStoryboard";
                        break;
                }

                switch (type)
                {
                    case POPUP_MESSAGE_TYPE.INFORMATION:
                        brush = (Brush)Application.Current.FindResource("BrushInfoPopup");
                        break;

                    case POPUP_MESSAGE_TYPE.WARNING:
                        brush = (Brush)Application.Current.FindResource("BrushWarningPopup");
                        break;

                    case POPUP_MESSAGE_TYPE.ERROR:
                        brush = (Brush)Application.Current.FindResource("BrushErrorPopup");
                        break;

                    // An unlisted type hides the popup and shows nothing.
                    default:
                        this.border_popup_message.Visibility = System.Windows.Visibility.Hidden;
                        return;
                }

                Storyboard storyboard = (Storyboard)this.border_popup_message.Resources[resource];
                this.text_popup_message.Text = message;
                this.border_popup_message.Background = brush;
                this.border_popup_message.Visibility = System.Windows.Visibility.Visible;

                storyboard.Begin();
            }
            else
            {
                this.Dispatcher.Invoke(new Action<POPUP_MESSAGE_TYPE, POPUP_MESSAGE_POSITION, POPUP_MESSAGE_MODE, string>(showPopupMessage), new object[] { type, position, mode, message });
            }
        }

        /// <summary>
        /// Does nothing unless the popup is visible. force hides it at once, as initializeWindow
        /// does, even for a popup that clicks do not close. Otherwise it plays the fade-out
        /// storyboard.
        /// </summary>
        private void hidePopupMessage(bool force = false)
        {
            if (this.border_popup_message.Visibility == System.Windows.Visibility.Visible)
            {
                if (force)
                {
                    this.border_popup_message.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    Storyboard storyboard = (Storyboard)this.border_popup_message.Resources["fadeoutStoryboard"];
                    storyboard.Begin();
                }
            }
        }

        /// <summary>
        /// Hides the popup border when the storyboard wired to this handler finishes.
        /// </summary>
        private void popupMessage_Completed(object sender, EventArgs e)
        {
            this.border_popup_message.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        #region イベント関連

        /// <summary>
        /// Builds the list rows. Each event time, stored in milliseconds, becomes local HH:mm:ss,
        /// and only the types enabled in _notificationTable are kept. The last header sort is then
        /// applied again, the selection is cleared and the view scrolls to the top. HH:mm:ss
        /// strings compare in time order, so sorting by date gives chronological order within a
        /// day.
        /// </summary>
        private void refreshEventList(List<EventData> list)
        {
            List<EventItem> eventItemList = new List<EventItem>();
            
            for (int i = 0; i < list.Count; i++)
            {
                string time = EQCViewer.Common.util.UnixTimeStampToDateTime(list[i].timestamp / 1000).ToLocalTime().ToString("HH:mm:ss");
                string type = list[i].type;
                string name = list[i].name;

                // Contains comes first because casting the missing entry of an unknown type to
                // bool would throw.
                if (_notificationTable.Contains(type) && (bool)_notificationTable[type])
                {
                    EventItem item = new EventItem();
                    item.date = time;
                    item.name = name;
                    eventItemList.Add(item);
                }
            }

            // Sorting uses the property named by the last clicked column's binding path, read
            // through reflection.
            if (_lastHeaderClicked != null)
            {
                Binding binding = (Binding)_lastHeaderClicked.Column.DisplayMemberBinding;
                string sortBy = binding.Path.Path;

                if (_lastDirection == ListSortDirection.Ascending)
                {
                    eventItemList = eventItemList.OrderBy(row => row.GetType().GetProperty(sortBy).GetValue(row)).ToList();
                }
                else
                {
                    eventItemList = eventItemList.OrderByDescending(row => row.GetType().GetProperty(sortBy).GetValue(row)).ToList();
                }
            }

            listview_event.ItemsSource = eventItemList;

            if (listview_event.Items.Count > 0)
            {
                listview_event.SelectedIndex = -1;
                listview_event.ScrollIntoView(listview_event.Items[0]);
            }
        }

        /// <summary>
        /// Fills the date combo with playDays entries counting back from today: with 3, today,
        /// yesterday and the day before. The combo and list handlers parse this text back into
        /// dates. Clearing the items raises SelectionChanged with no selection, and the handler
        /// ignores that because parsing fails.
        /// </summary>
        private void refreshEventDateList()
        {
            combo_event_date.Items.Clear();

            // 現在時間で取得日数に応じてプルダウン作成、
            DateTime dt = DateTime.Now;

            for (int i = 0; i < this._deviceInfo.plan.playDays; i++)
            {
                // 日付を追加
                string datetime = dt.ToString("yyyy年MM月dd日");
                combo_event_date.Items.Add(datetime);

                dt = dt.AddDays(-1);
            }
        }

        /// <summary>
        /// An index past the end is ignored. Setting the index raises SelectionChanged, which
        /// starts the event fetch for that date.
        /// </summary>
        private void selectEventDate(int index)
        {
            if (index < combo_event_date.Items.Count)
            {
                combo_event_date.SelectedIndex = index;
            }
        }

        // 再生情報変更イベントハンドラ
        private void OnMediaOpened(object sender, EventArgs e)
        {
            // Runs when the player opens a source. PREPARE_* moves to PLAY_* and shows a caption.
            // A next VOD file opened during playback stays PLAY_VOD and clears the caption. Any
            // other state goes to IDLE and closes the player. Then every control is redrawn, the
            // window is unblocked, and ctrlStopLiveTimer arms the live timeout once PLAY_LIVE is
            // set.
            switch (_playerStatus)
            {
                case PlayerStatus.PREPARE_LIVE:
                    _playerStatus = PlayerStatus.PLAY_LIVE;
                    showVideoInfo(util.getStringFromResource("string_live_video"));
                    break;

                case PlayerStatus.PREPARE_VOD:
                    _playerStatus = PlayerStatus.PLAY_VOD;
                    showVideoInfo(this._selEventData.datetime.ToString("yyyy年MM月dd日 HH:mm:ss") + " " + this._selEventData.name);
                    break;

                case PlayerStatus.PLAY_VOD:
                    _playerStatus = PlayerStatus.PLAY_VOD;
                    showVideoInfo(String.Empty);
                    break;

                default:
                    _playerStatus = PlayerStatus.IDLE;
                    closeVideoPlayer();
                    break;
            }

            ctrlStopLiveTimer();
            visiblePlayTime();
            visibleLiveMark();
            visiblePlayBar();
            visiblePlayer();
            visiblePlayPauseButton();
            showProgressRing(false);
            showProhibitedWindow(false);
        }

        // 再生終了イベントハンドラ
        private void OnMediaEnded(object sender, EventArgs e)
        {
            // At the end of a VOD file the next one plays. After the last file, END_VOD is set and
            // the player is closed, and OnMediaClosed turns that into IDLE. Other states drop to
            // IDLE.
            switch (_playerStatus)
            {
                case PlayerStatus.PLAY_VOD:
                    int playIndex = _vodPlayIndex + 1;
                    if (playIndex < _vodFileList.filelist.Count)
                    {
                        this.playVod(playIndex);
                    }
                    else
                    {
                        _playerStatus = PlayerStatus.END_VOD;
                        videoPlayer.Close();
                    }
                    break;

                default:
                    _playerStatus = PlayerStatus.IDLE;
                    videoPlayer.Close();
                    break;
            }

            showProgressRing(false);
            showProhibitedWindow(false);
            visiblePlayPauseButton();
        }

        // クローズイベントハンドラ
        private void OnMediaClosed(object sender, EventArgs e)
        {
            // Only a finished stream, END_VOD or END_LIVE, returns to IDLE and hides the play bar;
            // any other close leaves the state as it is.
            switch (_playerStatus)
            {
                case PlayerStatus.END_VOD:
                case PlayerStatus.END_LIVE:
                    _playerStatus = PlayerStatus.IDLE;
                    visiblePlayBar();
                    break;

                default:
                    break;
            }
            visiblePlayPauseButton();
        }

        // 失敗イベントハンドラ
        private void OnMediaFailed(object sender, WPFMediaKit.DirectShow.MediaPlayers.MediaFailedEventArgs e)
        {
            // Sets IDLE before ctrlStopLiveTimer so that the live timeout is cancelled, then
            // closes the player and shows an error that closes on a click.
            _playerStatus = PlayerStatus.IDLE;
            ctrlStopLiveTimer();
            closeVideoPlayer();
            visiblePlayer();
            visiblePlayPauseButton();
            showPopupMessage(POPUP_MESSAGE_TYPE.ERROR, POPUP_MESSAGE_POSITION.CENTER, POPUP_MESSAGE_MODE.TOUCH_CLOSE, util.getStringFromResource("string_error_video_play"));
            showProgressRing(false);
            showProhibitedWindow(false);
            _logger.Error("メディア再生エラー:" + e.Message);
        }


        // 現在位置変更イベントハンドラ
        private void OnMediaPositionChanged(object sender, EventArgs e)
        {
            // Position updates are ignored during a drag, so the thumb follows the mouse, not the
            // video.
            if (_sliderPlayDrag)
            {
                return;
            }

            ChangeSlideValue();
            setPlayTime();
        }

        // スライダーのValue変更イベントハンドラ
        private void sliderPlay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // Ignores changes made by ChangeSlideValue. A click on the track seeks at once, while
            // a drag seeks only when it completes.
            if (_sliderMediaChange)
            {
                return;
            }

            if (!_sliderPlayDrag)
            {
                ChangeMediaPosition();
            }
        }

        // スライダードラック開始前イベントハンドラ
        private void sliderPlay_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _sliderPlayDrag = true;
        }

        // スライダードラック完了イベントハンドラ
        private void sliderPlay_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Seeks first and clears the drag flag afterwards, so the position updates caused by
            // the seek do not pull the thumb back.
            ChangeMediaPosition();
            _sliderPlayDrag = false;
        }

        /// <summary>
        /// Moves the thumb to the position within the whole clip: the length of the earlier files
        /// plus the player position in milliseconds. With files of 60000 and 45000 ms, index 1 and
        /// a position of 100,000,000 units, ten seconds, the slider becomes 70000.
        /// _sliderMediaChange keeps this update from triggering a seek.
        /// </summary>
        private void ChangeSlideValue()
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (this._playerStatus != PlayerStatus.PLAY_VOD)
                {
                    return;
                }

                if (_sliderPlayDrag)
                {
                    return;
                }
                _sliderMediaChange = true;

                long durationTotal = getVodDuration(_vodPlayIndex);
                slider_play.Value = durationTotal + (videoPlayer.MediaPosition / 10000L);

                _sliderMediaChange = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(ChangeSlideValue));
            }
        }

        /// <summary>
        /// Seeks to the slider value across files. It takes the first file whose end is at or after
        /// the value, switches the player to that file if it differs, and sets the position inside
        /// it. With files of 60000, 45000 and 30000 ms and a value of 70000, file 1 ends at 105000
        /// and is chosen, and the position is (70000 − 60000) × 10000 = 100,000,000 units, ten
        /// seconds in.
        /// </summary>
        private void ChangeMediaPosition()
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (this._playerStatus != PlayerStatus.PLAY_VOD)
                {
                    return;
                }

                if (_sliderMediaChange)
                {
                    return;
                }
                // The drag flag stays set until the end so OnMediaPositionChanged does not move
                // the slider while the source and position change.
                _sliderPlayDrag = true;

                // 再生位置が変わった場合はビデオソースを変更する。
                int index = 0;

                for (int i = 0; i < _vodFileList.filelist.Count; i++)
                {
                    long duration = this.getVodDuration(i + 1);

                    if (duration >= slider_play.Value)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != _vodPlayIndex)
                {
                    playVod(index);
                }

                // ポジションを変更する
                long position = 0;
                if (slider_play.Value != _vodTotalDuration)
                {
                    long durationTotal = this.getVodDuration(_vodPlayIndex);
                    // Milliseconds into the chosen file become player units by multiplying by
                    // 10000.
                    position = ((long)slider_play.Value - durationTotal) * 10000;
                }
                else
                {
                    // 終端の場合は-2秒する
                    position = videoPlayer.MediaDuration - 20000000;
                }

                videoPlayer.MediaPosition = position;

                _sliderPlayDrag = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(ChangeMediaPosition));
            }
        }

        /// <summary>
        /// Closes the player only while it is playing. Off the UI thread, as when called from
        /// changeCameraWorker, it is queued with BeginInvoke.
        /// </summary>
        private void closeVideoPlayer()
        {
            if (_isWindowClosing)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (videoPlayer.IsPlaying)
                {
                    this.videoPlayer.Close();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(closeVideoPlayer));
            }
        }
        #endregion

        #region コントロールのイベントハンドラ
        // Liveボタン
        private void buttonLive_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while a job runs, because startLive then returns false.
            startLive(_token.accessToken, _deviceInfo.deviceId);
        }

        // 一時停止ボタン
        private void buttonPause_Click(object sender, RoutedEventArgs e)
        {
            // Pausing stops the player, so a paused live stream resumes through startLive with a
            // new address. The state changes before ctrlStopLiveTimer, so pausing a live stream
            // cancels its timeout.
            switch (this._playerStatus)
            {
                case PlayerStatus.PLAY_LIVE:
                    _playerStatus = PlayerStatus.PAUSE_LIVE;
                    break;

                case PlayerStatus.PLAY_VOD:
                    _playerStatus = PlayerStatus.PAUSE_VOD;
                    break;

                default:
                    _playerStatus = PlayerStatus.PLAY_LIVE;
                    break;
            }

            // ライブ再生時は5分で自動停止
            ctrlStopLiveTimer();

            videoPlayer.Stop(); 
            visiblePlayPauseButton();
        }

        // 停止ボタン
        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            // Also called by the live timeout with null arguments. END_* is set before the player
            // closes so that OnMediaClosed returns the state to IDLE.
            switch (this._playerStatus)
            {
                case PlayerStatus.PLAY_LIVE:
                    _playerStatus = PlayerStatus.END_LIVE;
                    break;

                case PlayerStatus.PLAY_VOD:
                    _playerStatus = PlayerStatus.END_VOD;
                    break;

                default:
                    _playerStatus = PlayerStatus.END_LIVE;
                    break;
            }

            // ライブ再生時は5分で自動停止
            ctrlStopLiveTimer();

            videoPlayer.Close();
            visiblePlayPauseButton();
            visibleLiveMark();
        }

        // 再生ボタン
        private void buttonPlay_Click(object sender, RoutedEventArgs e)
        {
            // A paused live stream restarts from a fresh stream address, and startLive replaces
            // PLAY_LIVE with PREPARE_LIVE when it accepts the start. A paused VOD first seeks to
            // the slider's value, which ChangeMediaPosition accepts because the state is already
            // PLAY_VOD, and then plays.
            switch (this._playerStatus)
            {
                case PlayerStatus.PAUSE_LIVE:
                    _playerStatus = PlayerStatus.PLAY_LIVE;
                    this.startLive(_token.accessToken, _deviceInfo.deviceId);
                    break;

                case PlayerStatus.PAUSE_VOD:
                    _playerStatus = PlayerStatus.PLAY_VOD;
                    ChangeMediaPosition();
                    videoPlayer.Play();
                    break;

                default:
                    _playerStatus = PlayerStatus.IDLE;
                    break;
            }

            visiblePlayPauseButton();
        }

        // 通知設定ボタン
        private void buttonEventSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the filter dialog. After OK, the filter table and the INI file are updated,
            // and the dates are rebuilt with today selected again, so the list is fetched again
            // under the new filter.
            EventSettingWindow window = new EventSettingWindow(_eventSetting);
            window.Owner = this;
            if (window.ShowDialog() == true)
            {
                // 通知状態を最新に更新
                _notificationTable["sleep_out_of_bed"] = window.eventSetting.enableOutofBed;
                _notificationTable["sleep_hr_over"] = window.eventSetting.enableHROver;
                _notificationTable["sleep_hr_under"] = window.eventSetting.enableHRUnder;
                _notificationTable["sleep_rr_over"] = window.eventSetting.enableRROver;
                _notificationTable["sleep_rr_under"] = window.eventSetting.enableRRUnder;
                _notificationTable["sleep_system_error"] = window.eventSetting.enableSystemError;
                _notificationTable["motion"] = window.eventSetting.enableMotion;

                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_OUT_OF_BED, window.eventSetting.enableOutofBed);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_HR_OVER, window.eventSetting.enableHROver);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_HR_UNDER, window.eventSetting.enableHRUnder);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_RR_OVER, window.eventSetting.enableRROver);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_RR_UNDER, window.eventSetting.enableRRUnder);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_SYSTEM_ERROR, window.eventSetting.enableSystemError);
                _iniFile.setValue(SECTION_EVENT, KEY_EVENT_MOTION, window.eventSetting.enableMotion);

                refreshEventDateList();
                selectEventDate(0);
            }

        }

        // 更新ボタン
        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the date list from today and reloads today's events, which also picks up a
            // new day.
            refreshEventDateList();
            selectEventDate(0);
        }

        // 最大化ボタン
        private void buttonLargeWindow_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the full-screen layout and swaps the full-screen buttons.
            _isNormalWindowSize = false;
            setMainWindowLayout();
            visibleSmallLargeWindowButton();
        }

        // 標準化ボタン
        private void buttonSmallWindow_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the normal layout and swaps the full-screen buttons back.
            _isNormalWindowSize = true;
            setMainWindowLayout();
            visibleSmallLargeWindowButton();
        }

        // ダウンロードボタン
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            // Finds the raw event behind the selected row by matching its name and the time
            // rebuilt from the combo date plus the row's time. The last match wins, and with no
            // match _selEventData keeps its earlier value. The download then starts one minute
            // before that event.
            if (listview_event.SelectedIndex < 0)
            {
                return;
            }

            EventItem item = (EventItem)listview_event.SelectedItem;
            string dateString = (string)combo_event_date.SelectedItem;

            // 再生対象を設定日と一致および日時が一致するイベントを再生対象とする
            for (int i = 0; i < _eventList.Count; i++)
            {
                if (_eventList[i].name == item.name && _eventList[i].datetime == DateTime.Parse(dateString + " " + item.date))
                {
                    _selEventData = _eventList[i];
                }
            }

            // 開始時間は1分前
            DateTime eventTime = _selEventData.datetime;
            // With DOWNLOAD_DURATION at 180000 ms, the clip covers 1 minute before to 2 minutes
            // after the event.
            DateTime since = eventTime.AddMinutes(-1);
            
            // ダウンロード開始
            startDownload(_token.accessToken, _deviceInfo.deviceId, since, DOWNLOAD_DURATION);
        }

        // 音量
        private void buttonVolume_Click(object sender, RoutedEventArgs e)
        {
            // Toggles mute through the slider. At 0.7 a click sets 0 and the slider handler
            // records 0.7 in _prevVolume, and the next click restores 0.7.
            double value = 0;
            if (_volume == MUTE_VOLUME)
            {
                value = _prevVolume;
            }
            else
            {
                value = MUTE_VOLUME;
            }

            slider_volume.Value = value;
        }

        // スライダーの音量変更イベントハンドラ
        private void sliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            _volume = slider_volume.Value;
            videoPlayer.Volume = _volume;

            visibleVolumeButton();

            // _prevVolume changes only when the level moves from a non-zero value to zero.
            if (_volume == MUTE_VOLUME && e.OldValue != MUTE_VOLUME)
            {
                _prevVolume = e.OldValue;
            }
        }

        // 日付コンボ
        private void comboEventDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fetches the chosen day's events, from its midnight to the next day's midnight. A
            // selection that does not parse as a date, such as none after the items are cleared,
            // fetches nothing.
            DateTime dt;

            if (DateTime.TryParse((string)combo_event_date.SelectedItem, out dt))
            {
                DateTime until = dt.AddDays(1);
                getEventList(_token.accessToken, _deviceInfo.deviceId, dt, until);
            }
        }

        // イベントリスト選択
        private void listviewEvent_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Plays the recording around the selected event, from one minute before it to two
            // minutes after, with the same name-and-time matching as the download button. Any
            // click here also starts fading out a popup, even one that other clicks do not close,
            // and re-evaluates the download button.
            int index = listview_event.SelectedIndex;
            if (index >= 0 && _eventList.Count > index)
            {
                EventItem item = (EventItem)listview_event.SelectedItem;
                string dateString = (string)combo_event_date.SelectedItem;

                // VOD再生対象を設定日と一致するイベントを再生対象とする
                for (int i = 0; i < _eventList.Count; i++)
                {
                    if (_eventList[i].name == item.name && _eventList[i].datetime == DateTime.Parse(dateString + " " + item.date))
                    {
                        _selEventData = _eventList[i];
                    }
                }

                // VOD再生開始時刻
                DateTime since = _selEventData.datetime.AddMinutes(-1);
                DateTime until = _selEventData.datetime.AddMinutes(2);
                startVod(_token.accessToken, _deviceInfo.deviceId, since, until);
            }
            hidePopupMessage(false);
            visibleDownloadButton();
        }

        // イベントリスト ヘッダー
        private GridViewColumnHeader _lastHeaderClicked = null;
        /// <summary>
        /// The last sorted header and its direction, kept so that refreshEventList can apply the
        /// same sort to new data.
        /// </summary>
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        private void eventListHeader_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks that do not land on a header with a column, such as the GridView
            // padding header.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null || headerClicked.Column == null)
                return;

            Binding binding = (Binding)headerClicked.Column.DisplayMemberBinding;
            string sortBy = binding.Path.Path;
            ListView listView = (ListView)sender;
            var items = listView.ItemsSource.Cast<object>().ToList();

            // Sorts ascending by the column's property. If the rows are already in that order they
            // are reversed, so repeated clicks alternate.
            var sortedList = items.OrderBy(row => row.GetType().GetProperty(sortBy).GetValue(row)).ToList();
            if (sortedList.SequenceEqual(items))
            {
                sortedList.Reverse();
            }

            listView.ItemsSource = sortedList;

            ListSortDirection direction = ListSortDirection.Ascending;

            // The arrow has its own rule: descending only when the same header was last shown
            // ascending, and ascending otherwise.
            if (headerClicked == _lastHeaderClicked && _lastDirection == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }

            if (direction == ListSortDirection.Ascending)
            {
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
            }
            else
            {
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
            }

            // The previous header loses its arrow when another column is sorted.
            if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
            {
                _lastHeaderClicked.Column.HeaderTemplate = null;
            }

            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;
        }
        #endregion


        #region その他イベントハンドラ
        private void window_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the window fades out the popup unless it was shown as NO_CLOSE.
            if (_popupMessageMode != POPUP_MESSAGE_MODE.NO_CLOSE)
            {
                hidePopupMessage();
            }
        }

        private void button_MouseButtonDown(object sender, RoutedEventArgs e)
        {
            // Clicks routed from buttons follow the same rule.
            if (_popupMessageMode != POPUP_MESSAGE_MODE.NO_CLOSE)
            {
                hidePopupMessage();
            }
        }


        #endregion
    }
}
