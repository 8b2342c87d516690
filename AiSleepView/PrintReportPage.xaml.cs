/*
 * Builds one printable sleep report in the constructor for each entry of the application-wide
 * print list, covering the fourteen days that end at the print date. Server settings come from an
 * ini file under local application data. For every room and day, one blocking HTTP request fetches
 * a JSON report. Each day's comma-separated status string is drawn as vertical colour bars using
 * getSleepType, and getSleepTime totals it into sleep time and out-of-bed counts, shown next to
 * rating icons. The finished grids are stacked into sp_main and also kept in PrintMainGrid and
 * PrintTargetGrid, at the same index as the print list.
 */
using AiSleepView.Common;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace AiSleepView
{
    /// <summary>
    /// PrintReportPage.xaml の相互作用ロジック
    /// </summary>
    /// 

    public partial class PrintReportPage : Page
    {
        /// <summary>
        /// Index i holds the bordered outer grid built for the i-th print-list entry; the array
        /// stays null when no print list was set.
        /// </summary>
        public Grid[] PrintMainGrid { get; set; }       //部屋単位のグリッド
        /// <summary>
        /// Same index as PrintMainGrid; holds the inner grid with the legend, time axis and
        /// fourteen day rows, which is the child of the matching outer grid.
        /// </summary>
        public Grid[] PrintTargetGrid { get; set; }     //部屋単位の表全体のグリッド

        const int TOP_MARGIN = 30;                      //表の全体の上下左右余白
        const int LEFT_MARGIN = 10;
        const int CANVAS_TOP_MARGIN = 40;               //折れ線グラフの上部余白

        //睡眠ステータスごとのカラー
        private String[] SLEEP_STATUS_COLOR_CODE = new String[] { "#3949AB", "#1E88E5", "#AB47BC", "#1976D2", "#4CAF50", "#DDDDDD", "#AAAAAA" };

        //サーバー認証情報
        private String _server_host;        //サーバー認証
        /// <summary>
        /// These connection settings are filled from the ini file in the constructor and appended
        /// as query parameters to every report request.
        /// </summary>
        private String _home_id;
        private String _user_login;
        private String _user_pass;
        private String _webapi_scheme;

        /// <summary>
        /// Reads PRINT_LIST and PRINT_DATE from Application.Current.Properties, so both must be set
        /// before the page is created. PRINT_LIST must be an ObservableCollection&lt;PrintData&gt;
        /// and PRINT_DATE a string that Convert.ToDateTime accepts, otherwise the cast or the
        /// conversion throws.
        /// </summary>
        public PrintReportPage()
        {
            //印刷時は親ウインドウの高さを取得できないため、コンストラクタ内で動的に親ウインドウの高さを決定できない。
            //そのため、親ウインドウの高さは固定かつ、ページ高さを長くして見切れを回避する。
            InitializeComponent();

            //印刷対象リストが未定義の場合は処理を行わずリターン
            if (Application.Current.Properties["PRINT_LIST"] != null)
            {
                //アプリケーションフォルダからiniファイルを取得
                String iniPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CS1000View\\CS1000View.ini");
                // The ini file's folder is created when it is missing, so IniFile is always given
                // a path whose directory exists.
                String dirpath = System.IO.Path.GetDirectoryName(iniPath);
                //バイナリ置き場に指定ファイルが無ければ作る
                if (Directory.Exists(dirpath) == false)
                {
                    Directory.CreateDirectory(dirpath);
                }
                IniFile ini = new IniFile(iniPath);
                //サーバー認証情報を取得
                _server_host = ini.GetValue("SETTING", "SERVER_HOST", "report-server.example");
                // Missing home, user and password keys default to empty strings, which are then
                // sent as empty query values.
                _home_id = ini.GetValue("SETTING", "HOME_ID", "");
                _user_login = ini.GetValue("SETTING", "USER_ID", "");
                _user_pass = ini.GetValue("SETTING", "USER_PW", "");
                // A missing USE_HTTPS key defaults to https. Any value other than "true", in any
                // letter case, selects plain http.
                if (ini.GetValue("SETTING", "USE_HTTPS", "True").ToUpper() == "TRUE")
                {
                    _webapi_scheme = "https";
                }
                else
                {
                    _webapi_scheme = "http";
                }

                //印刷対象のデータを取得
                Application app = Application.Current;
                // One date anchors every room's report: row 0 shows this date and each later row
                // goes back one more day.
                DateTime date = Convert.ToDateTime((String)app.Properties["PRINT_DATE"]);
                ObservableCollection<PrintData> datalist = (ObservableCollection<PrintData>)app.Properties["PRINT_LIST"];
                // An empty list gives zero-length arrays and adds nothing to the page.
                int dataNum = datalist.Count;

                this.PrintMainGrid = new Grid[dataNum];
                this.PrintTargetGrid = new Grid[dataNum];

                //印刷対象の部屋数分、表データを生成しリストに格納
                for (int i = 0; i < dataNum; i++)
                {
                    PrintData item = datalist[i];

                    //個人IDを取得
                    String[] divideID = item.ID.Split('_');
                    String userno = "";
                    // The user number is the text after the first underscore of the ID, e.g.
                    // "12_3_x" gives "3". An ID without an underscore sends an empty user_no.
                    if (divideID.Length > 1)
                    {
                        userno = divideID[1];
                    }

                    //枠線の設定
                    Border _border = new Border();
                    // No size is set, so the border stretches to fill the 1150×794 outer grid. It
                    // is added before the inner grid, so it is drawn beneath it.
                    _border.BorderBrush = Brushes.Black;        //枠線の色
                    _border.BorderThickness = new Thickness(1, 1, 1, 1);    //枠線の太さ

                    //表全体のグリッド
                    Grid _mainGrid = new Grid();
                    // Outer and inner grids share the same fixed 1150×794 size. Only the outer
                    // grid gets the 5-unit top and bottom margin that separates stacked reports.
                    _mainGrid.Width = 1150;
                    _mainGrid.Height = 794;
                    _mainGrid.Margin = new Thickness(0, 5, 0, 5);

                    //グラフのグリッド
                    Grid _targetgrid = new Grid();
                    _targetgrid.Width = 1150;
                    _targetgrid.Height = 794;
                    _targetgrid.Margin = new Thickness(0, 0, 0, 0);

                    //ヘッダ
                    Label _label_header = new Label();
                    // A full-width space separates the room name from the name in the header,
                    // which sits TOP_MARGIN (30) units below the top.
                    _label_header.Content = item.RoomName + "　" + item.Name;
                    _label_header.Height = 45;
                    _label_header.Margin = new Thickness(0, TOP_MARGIN, 0, 0);
                    _label_header.VerticalAlignment = VerticalAlignment.Top;
                    _label_header.FontSize = 22;
                    _label_header.FontWeight = FontWeights.Bold;
                    _label_header.HorizontalContentAlignment = HorizontalAlignment.Center;
                    _label_header.VerticalContentAlignment = VerticalAlignment.Center;

                    //睡眠ステータスの見方
                    Rectangle _q1 = new Rectangle();
                    SolidColorBrush _solidColorBrush = new SolidColorBrush();
                    _q1.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _q1.HorizontalAlignment = HorizontalAlignment.Left;
                    // Legend swatches use colour indices 0 to 6 in the same order the bars use, so
                    // swatch n explains bars of status n. Swatches sit at x = 125, 225, … 725, and
                    // each label is 40 units to its right.
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[0]);
                    _q1.Fill = _solidColorBrush;
                    _q1.Width = 35;
                    _q1.Height = 25;
                    _q1.Margin = new Thickness(125, 70, 0, 0);
                    _q1.Stroke = Brushes.Black;

                    Label label_so_dep = new Label();
                    label_so_dep.Content = "深い睡眠";
                    label_so_dep.Height = 45;
                    label_so_dep.Margin = new Thickness(165, 70, 0, 0);
                    label_so_dep.VerticalAlignment = VerticalAlignment.Top;
                    label_so_dep.FontWeight = FontWeights.Bold;

                    Rectangle _q2 = new Rectangle();
                    _q2.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _q2.HorizontalAlignment = HorizontalAlignment.Left;
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[1]);
                    _q2.Fill = _solidColorBrush;
                    _q2.Width = 35;
                    _q2.Height = 25;
                    _q2.Margin = new Thickness(225, 70, 0, 0);
                    _q2.Stroke = Brushes.Black;

                    Label label_so_light = new Label();
                    label_so_light.Content = "浅い睡眠";
                    label_so_light.Height = 45;
                    label_so_light.Margin = new Thickness(265, 70, 0, 0);
                    label_so_light.VerticalAlignment = VerticalAlignment.Top;
                    label_so_light.FontWeight = FontWeights.Bold;

                    Rectangle _q3 = new Rectangle();
                    _q3.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _q3.HorizontalAlignment = HorizontalAlignment.Left;
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[2]);
                    _q3.Fill = _solidColorBrush;
                    _q3.Width = 35;
                    _q3.Height = 25;
                    _q3.Margin = new Thickness(325, 70, 0, 0);
                    _q3.Stroke = Brushes.Black;

                    Label label_so_rem = new Label();
                    label_so_rem.Content = "REM睡眠";
                    label_so_rem.Height = 45;
                    label_so_rem.Margin = new Thickness(365, 70, 0, 0);
                    label_so_rem.VerticalAlignment = VerticalAlignment.Top;
                    label_so_rem.FontWeight = FontWeights.Bold;

                    Rectangle _q4 = new Rectangle();
                    _q4.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _q4.HorizontalAlignment = HorizontalAlignment.Left;
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[3]);
                    _q4.Fill = _solidColorBrush;
                    _q4.Width = 35;
                    _q4.Height = 25;
                    _q4.Margin = new Thickness(425, 70, 0, 0);
                    _q4.Stroke = Brushes.Black;

                    Label label_sleeping = new Label();
                    label_sleeping.Content = "睡眠";
                    label_sleeping.Height = 45;
                    label_sleeping.Margin = new Thickness(465, 70, 0, 0);
                    label_sleeping.VerticalAlignment = VerticalAlignment.Top;
                    label_sleeping.FontWeight = FontWeights.Bold;

                    Rectangle _qd = new Rectangle();
                    _qd.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _qd.HorizontalAlignment = HorizontalAlignment.Left;
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[4]);
                    _qd.Fill = _solidColorBrush;
                    _qd.Width = 35;
                    _qd.Height = 25;
                    _qd.Margin = new Thickness(525, 70, 0, 0);
                    _qd.Stroke = Brushes.Black;

                    Label label_awake = new Label();
                    label_awake.Content = "覚醒";
                    label_awake.Height = 45;
                    label_awake.Margin = new Thickness(565, 70, 0, 0);
                    label_awake.VerticalAlignment = VerticalAlignment.Top;
                    label_awake.FontWeight = FontWeights.Bold;

                    Rectangle _qe = new Rectangle();
                    _qe.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _qe.HorizontalAlignment = HorizontalAlignment.Left;
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[5]);
                    _qe.Fill = _solidColorBrush;
                    _qe.Width = 35;
                    _qe.Height = 25;
                    _qe.Margin = new Thickness(625, 70, 0, 0);
                    _qe.Stroke = Brushes.Black;

                    Label label_outofbed = new Label();
                    label_outofbed.Content = "離床";
                    label_outofbed.Height = 45;
                    label_outofbed.Margin = new Thickness(665, 70, 0, 0);
                    label_outofbed.VerticalAlignment = VerticalAlignment.Top;
                    label_outofbed.FontWeight = FontWeights.Bold;

                    Rectangle _qf = new Rectangle();
                    _qf.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    _qf.HorizontalAlignment = HorizontalAlignment.Left;
                    // getSleepType returns index 6 only for a chunk that holds at least one "7"
                    // and no status from 1 to 6.
                    _solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(SLEEP_STATUS_COLOR_CODE[6]);
                    _qf.Fill = _solidColorBrush;
                    _qf.Width = 35;
                    _qf.Height = 25;
                    _qf.Margin = new Thickness(725, 70, 0, 0);
                    _qf.Stroke = Brushes.Black;

                    Label label_none = new Label();
                    label_none.Content = "測定なし";
                    label_none.Height = 45;
                    label_none.Margin = new Thickness(765, 70, 0, 0);
                    label_none.VerticalAlignment = VerticalAlignment.Top;
                    label_none.FontWeight = FontWeights.Bold;

                    //折れ線グラフの時間軸
                    Label label_1200 = new Label();
                    // Hour labels are spaced with literal space characters rather than by layout.
                    // Changing this label's font size, width or margin shifts them against the
                    // tick marks below and the canvas.
                    label_1200.Content = "12:00" +
                                    "                   15:00" +
                                    "                  18:00" +
                                    "                  21:00" +
                                    "                  00:00" +
                                    "                    03:00" +
                                    "                    06:00" +
                                    "                   09:00" +
                                    "                  12:00";
                    label_1200.Width = 760;
                    label_1200.Height = 31;
                    label_1200.Margin = new Thickness(125, 110, 0, 0);
                    label_1200.HorizontalAlignment = HorizontalAlignment.Left;
                    label_1200.VerticalAlignment = VerticalAlignment.Top;
                    label_1200.FontSize = 12;

                    Label label_below = new Label();
                    // Nine bars mark the nine times above, and their spacing is again set only by
                    // space characters, so text and ticks must be edited together.
                    label_below.Content = "|" +
                                    "                          |" +
                                    "                          |" +
                                    "                          |" +
                                    "                          |" +
                                    "                            |" +
                                    "                            |" +
                                    "                          |" +
                                    "                          |";
                    label_below.Width = 738;
                    label_below.Height = 31;
                    label_below.Margin = new Thickness(138, 135, 0, 0);
                    label_below.HorizontalAlignment = HorizontalAlignment.Left;
                    label_below.VerticalAlignment = VerticalAlignment.Top;
                    label_below.FontSize = 12;

                    //折れ線グラフの集計値
                    Label label_sleep_header = new Label();
                    label_sleep_header.Content = "睡眠時間\n(離床回数)";
                    label_sleep_header.Width = 760;
                    label_sleep_header.Height = 35;
                    // The summary column headers sit at x 910, 980 and 1050, while the per-day
                    // values below use x 910, 995 and 1060.
                    label_sleep_header.Margin = new Thickness(905 + 5, 110, 0, 0);
                    label_sleep_header.HorizontalAlignment = HorizontalAlignment.Left;
                    label_sleep_header.VerticalAlignment = VerticalAlignment.Top;
                    label_sleep_header.FontSize = 9;
                    label_sleep_header.FontWeight = FontWeights.Bold;

                    Label lqdiv_header = new Label();
                    lqdiv_header.Content = "睡眠クオリティ";
                    lqdiv_header.Width = 760;
                    lqdiv_header.Height = 31;
                    lqdiv_header.Margin = new Thickness(975 + 5, 110, 0, 0);
                    lqdiv_header.HorizontalAlignment = HorizontalAlignment.Left;
                    lqdiv_header.VerticalAlignment = VerticalAlignment.Top;
                    lqdiv_header.FontSize = 9;
                    lqdiv_header.FontWeight = FontWeights.Bold;

                    Label ldiv_header = new Label();
                    ldiv_header.Content = "ゆらぎ健康度";
                    ldiv_header.Width = 760;
                    ldiv_header.Height = 31;
                    ldiv_header.Margin = new Thickness(1045 + 5, 110, 0, 0);
                    ldiv_header.HorizontalAlignment = HorizontalAlignment.Left;
                    ldiv_header.VerticalAlignment = VerticalAlignment.Top;
                    ldiv_header.FontSize = 9;
                    ldiv_header.FontWeight = FontWeights.Bold;

                    // Children are added in this order only to set drawing order. Each element's
                    // position comes from its margin and top-left alignment, not from grid rows or
                    // columns.
                    _targetgrid.Children.Add(_label_header);
                    _targetgrid.Children.Add(_q1);
                    _targetgrid.Children.Add(label_so_dep);
                    _targetgrid.Children.Add(_q2);
                    _targetgrid.Children.Add(label_so_light);
                    _targetgrid.Children.Add(_q3);
                    _targetgrid.Children.Add(label_so_rem);
                    _targetgrid.Children.Add(_q4);
                    _targetgrid.Children.Add(label_sleeping);
                    _targetgrid.Children.Add(_qd);
                    _targetgrid.Children.Add(label_awake);
                    _targetgrid.Children.Add(_qe);
                    _targetgrid.Children.Add(label_outofbed);
                    _targetgrid.Children.Add(_qf);
                    _targetgrid.Children.Add(label_none);
                    _targetgrid.Children.Add(label_1200);
                    _targetgrid.Children.Add(label_below);
                    _targetgrid.Children.Add(label_sleep_header);
                    _targetgrid.Children.Add(lqdiv_header);
                    _targetgrid.Children.Add(ldiv_header);

                    // Vertical offset of the current day row. It starts below the axis and grows
                    // by 40 per day, so the 14th row starts at 160 + 13 × 40 = 680, inside the
                    // 794-high grid.
                    double yposition = 160;

                    //直近14日分の日付・折れ線グラフ・集計値を表
                    for (int dateCount = 0; dateCount < 14; dateCount++)
                    {
                        //日付ラベルの位置を調整（差分0は1行目を指すので、差分に「-」をかけて過去方向を加算する）
                        TimeSpan ts = new TimeSpan(-dateCount, 0, 0, 0);
                        // dateCount 0 is the print date and 13 is thirteen days earlier, so rows
                        // run from newest at the top to oldest at the bottom.
                        System.DateTime dt = date.Add(ts);

                        //日付データ
                        String dateString = dt.ToString("MM月/dd日(ddd)");
                        // The displayed date uses the current culture's abbreviated weekday.
                        // dataDate is the fixed yyyy-MM-dd form sent to the server.
                        String dataDate = dt.ToString("yyyy-MM-dd");

                        Label label_day = new Label();
                        label_day.Content = dateString;
                        label_day.Width = 125;
                        label_day.Height = 40;
                        label_day.Margin = new Thickness(22, yposition, 0, 0);
                        label_day.HorizontalAlignment = HorizontalAlignment.Left;
                        label_day.VerticalAlignment = VerticalAlignment.Top;
                        label_day.FontSize = 12;

                        //折れ線グラフ
                        Canvas _canvas = new Canvas();
                        // The canvas is 720 units wide, with one vertical bar per unit, and starts
                        // at x 145, just right of the date labels.
                        _canvas.Width = 720;
                        _canvas.Height = 30;
                        _canvas.Margin = new Thickness(145, yposition, 0, 0);
                        _canvas.HorizontalAlignment = HorizontalAlignment.Left;
                        _canvas.VerticalAlignment = VerticalAlignment.Top;

                        //集計値　睡眠時間(離床回数)
                        Label _sleeptime = new Label();
                        // This label and the two images stay empty when no valid report arrives,
                        // so a failed day shows only its date and a blank bar area.
                        _sleeptime.Width = 125;
                        _sleeptime.Height = 40;
                        _sleeptime.Margin = new Thickness(910, yposition, 0, 0);
                        _sleeptime.HorizontalAlignment = HorizontalAlignment.Left;
                        _sleeptime.VerticalAlignment = VerticalAlignment.Top;
                        _sleeptime.FontSize = 12;

                        //集計値　睡眠クオリティ
                        Image _lqdiv = new Image();
                        // The quality and fluctuation icons are fixed 120×35 images. A source is
                        // set only when the matching report field is non-null.
                        _lqdiv.Width = 120;
                        _lqdiv.Height = 35;
                        _lqdiv.Margin = new Thickness(995, yposition, 0, 0);
                        _lqdiv.HorizontalAlignment = HorizontalAlignment.Left;
                        _lqdiv.VerticalAlignment = VerticalAlignment.Top;

                        //集計値　ゆらぎ健康度
                        Image _ldiv = new Image();
                        _ldiv.Width = 120;
                        _ldiv.Height = 35;
                        _ldiv.Margin = new Thickness(1060, yposition, 0, 0);
                        _ldiv.HorizontalAlignment = HorizontalAlignment.Left;
                        _ldiv.VerticalAlignment = VerticalAlignment.Top;

                        //JsonReportを取得
                        String url = _webapi_scheme + "://" 
                                                + _server_host
                                                + "/sleep_monitor/home_monitor/json.php?q=report"
                                                + "&type=report"
                                                + "&home_id=" + _home_id
                                                + "&user_login=" + _user_login
                                                + "&user_pass=" + _user_pass
                                                + "&user_no=" + userno
                                                + "&date=" + dataDate;

                        // This is one blocking request per room per day, so 14 requests per room
                        // run in sequence, each bounded by getHttpServerData's 1000 ms timeout.
                        // The login values travel in the query string.
                        JsonReport jsonReport = JsonConvert.DeserializeObject<JsonReport>(getHttpServerData(url));

                        // Only a non-null report whose code parses to 200 fills the row, and a
                        // non-numeric code makes int.Parse throw. Every field below is read from
                        // data[0] alone.
                        if ((jsonReport != null)
                            && int.Parse(jsonReport.code) == 200)
                        {
                            //睡眠クオリティ画像取得
                            if (jsonReport.data[0].SLEEP_QUALITY != null) {
                                // SLEEP_QUALITY of 51 or more selects Status_No1, 26 to 50 selects
                                // Status_No2, and every lower value selects Status_No8; e.g. 30
                                // gives Status_No2. The branches cover every integer.
                                int spval = int.Parse(jsonReport.data[0].SLEEP_QUALITY);
                                String spimgfile = "";
                                if (spval >= 51) {
                                    spimgfile = "Resources/Status_No1.png";
                                }
                                else if (spval >= 26 && spval <= 50 ) {
                                    spimgfile = "Resources/Status_No2.png";
                                }
                                else if (spval >= 16 && spval <= 25)
                                {
                                    spimgfile = "Resources/Status_No8.png";
                                }
                                else if (spval >= 6 && spval <= 15)
                                {
                                    spimgfile = "Resources/Status_No8.png";
                                }
                                else if (spval <= 5)
                                {
                                    spimgfile = "Resources/Status_No8.png";
                                }
                                BitmapImage bitmapImage_lqdiv = new BitmapImage();
                                bitmapImage_lqdiv.BeginInit();
                                bitmapImage_lqdiv.UriSource = new Uri(spimgfile, UriKind.Relative);
                                bitmapImage_lqdiv.EndInit();
                                _lqdiv.Source = bitmapImage_lqdiv;
                            }

                            //ゆらぎ健康度画像取得
                            if (jsonReport.data[0].FLUCTUATION != null) {
                                // Parsed with the current culture's number format. A FLUCTUATION
                                // from 0.8 to 1.0 inclusive selects Status_No1, and any value
                                // above 1.0 or below 0.8 selects Status_No8; e.g. 0.75 gives
                                // Status_No8.
                                double fluctuation = double.Parse(jsonReport.data[0].FLUCTUATION);
                                String sstimgfile = "";
                                if (fluctuation > 1.0)
                                {
                                    sstimgfile = "Resources/Status_No8.png";
                                }
                                else if (fluctuation >= 0.8 && fluctuation <= 1.0)
                                {
                                    sstimgfile = "Resources/Status_No1.png";
                                }
                                else if (fluctuation >= 0.7 && fluctuation < 0.8)
                                {
                                    sstimgfile = "Resources/Status_No8.png";
                                }
                                else if(fluctuation < 0.7)
                                {
                                    sstimgfile = "Resources/Status_No8.png";
                                }
                                BitmapImage bitmapImage_ldiv = new BitmapImage();
                                bitmapImage_ldiv.BeginInit();
                                bitmapImage_ldiv.UriSource = new Uri(sstimgfile, UriKind.Relative);
                                bitmapImage_ldiv.EndInit();
                                _ldiv.Source = bitmapImage_ldiv;
                            }
                           
                            //DATA はテキストが","区切りで入っているので分割して配列へ格納
                            String[] arrtype = jsonReport.data[0].DATA.Split(',');
                            // Sets how many status entries are merged into each one-unit column:
                            // the integer part of count/720, but at least 1. With 1440 entries
                            // xSize is 2 and all 720 columns are drawn. With 1000 entries it is 1,
                            // so only the first 720 entries are shown. With 500 entries it is 1
                            // and drawing stops after 500 columns.
                            int xSize = (int)(arrtype.Length / _canvas.Width);
                            if (xSize == 0)
                            {
                                xSize = 1;
                            }
                            int length = 0;

                            // The loop stops at the canvas width, or when a full chunk of xSize
                            // entries no longer fits, so trailing entries that cannot fill a chunk
                            // are not drawn.
                            for (int xCanvas = 0; xCanvas < (int)_canvas.Width && length + xSize <= arrtype.Length; xCanvas++)
                            {

                                Line _line = new Line();
                                _line.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 176, 240));
                                String[] arr = new String[xSize];
                                Array.Copy(arrtype, length, arr, 0, xSize);
                                // Each chunk becomes one full-height bar coloured by the dominant
                                // status that getSleepType picks from it.
                                int status = getSleepType(arr);
                                length = length + xSize;
                                String color = SLEEP_STATUS_COLOR_CODE[status];
                                SolidColorBrush _solidColorBrush2 = (SolidColorBrush)new BrushConverter().ConvertFrom(color);
                                _line.Stroke = _solidColorBrush2;
                                // X1 equals X2, so the line is vertical at column xCanvas and
                                // spans y 1 to the canvas height of 30.
                                _line.X1 = xCanvas;
                                _line.Y1 = 1;
                                _line.X2 = xCanvas;
                                _line.Y2 = _canvas.Height;
                                _line.SnapsToDevicePixels = true;
                                // Aliased edges and pixel snapping draw each 1.5-thick bar on
                                // whole device pixels, so neighbouring bars do not blend into
                                // anti-aliased edges.
                                _line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                                _line.StrokeThickness = 1.5;
                                _canvas.Children.Add(_line);
                            }

                            int sleeptime = 0;
                            int outofbed = 0;
                            // getSleepTime scans only part of the day's entries. Its totals are
                            // added to the server's SLEEP_TIME and OUT_BED values below.
                            getSleepTime(arrtype, ref sleeptime, ref outofbed);
                            
                            int hour = 0;
                            int minute = 0;

                            // The sum is treated as minutes and split into hours and minutes. E.g.
                            // SLEEP_TIME 100 plus 25 counted gives 125, which shows as 02:05; with
                            // OUT_BED 1 plus 2 counted episodes the label reads 02:05(3).
                            int totalSleepTime = int.Parse(jsonReport.data[0].SLEEP_TIME) + sleeptime;
                            if (totalSleepTime >= 60)
                            {
                                hour = totalSleepTime / 60;
                                minute = totalSleepTime - (hour * 60);
                            }
                            else
                            {
                                minute = totalSleepTime;
                            }
                            int outbed = int.Parse(jsonReport.data[0].OUT_BED) + outofbed;
                            // D2 pads to at least two digits, so 5 becomes "05" while a value over
                            // 99 prints in full.
                            _sleeptime.Content = string.Format("{0:D2}", hour) + ":" + string.Format("{0:D2}", minute) + "(" + outbed + ")";
                            
                        }

                        // These five elements are added whether or not the request succeeded, so
                        // every report always has fourteen date rows.
                        _targetgrid.Children.Add(label_day);
                        _targetgrid.Children.Add(_canvas);
                        _targetgrid.Children.Add(_sleeptime);
                        _targetgrid.Children.Add(_lqdiv);
                        _targetgrid.Children.Add(_ldiv);
                        // Each row is 40 units tall, matching the heights of the day and summary
                        // labels.
                        yposition = yposition + 40;
                    }

                    _mainGrid.Children.Add(_border);
                    _mainGrid.Children.Add(_targetgrid);

                    // Both arrays are filled at the same index as the print list, so a caller can
                    // pair either grid with datalist[i].
                    this.PrintMainGrid[i] = _mainGrid;
                    this.PrintTargetGrid[i] = _targetgrid;

                    //ページにグリッドを追加
                    sp_main.Children.Add(_mainGrid);

                }
            }
        }

        /// <summary>
        /// 睡眠ステータスから優勢なデータを取得し
        /// そのステータスを色に変換
        /// </summary>
        private int getSleepType(String[] arrtype)
        {

            // counter[k] counts entries equal to the string k+1, so index k is also the colour
            // index. Values outside "1" to "7", including empty strings, are ignored.
            int[] counter = new int[7];
            // Set by statuses 1 to 6 but not by 7, so a chunk holding any status from 1 to 6 never
            // comes out as status 7.
            bool measured = false;

            for (int index = 0; index < arrtype.Length; index++)
            {
                if (arrtype[index].Equals("1"))
                {
                    counter[0]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("2"))
                {
                    counter[1]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("3"))
                {
                    counter[2]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("4"))
                {
                    counter[3]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("5"))
                {
                    counter[4]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("6"))
                {
                    counter[5]++;
                    measured = true;
                }
                else if (arrtype[index].Equals("7"))
                {
                    counter[6]++;
                }
            }
            if (measured)
            {
                // Zeroing counter 6 after the scan lets any recorded status win over "7". E.g.
                // ["7","7","2"] counts 0,1,0,0,0,0,2; index 6 is then zeroed, so the result is
                // index 1.
                counter[6] = 0;
            }
            int max = counter.Max();
            // IndexOf returns the first maximum, so ties go to the lower index, and a chunk with
            // no recognised values returns 0.
            return counter.ToList().IndexOf(max);
        }

        /// <summary>
        /// 睡眠時間(睡眠凡例を除く睡眠ステータスの数)と
        /// 離床回数(睡眠凡例を除く睡眠ステータスのステータス7の数)を集計
        /// </summary>
        private void getSleepTime(String[] arrSleepData, ref int sleep_time, ref int outofbed)
        {
            // Statuses 1 to 4 each add one to the sleep count. A run of consecutive 6 entries
            // counts as one out-of-bed episode, and a 1 to 5 or a 7 ends the run.
            int sleeptime = 0;
            int outbed = 0;

            // Tracks whether the last recognised entry was 6. Entries outside 1 to 7 leave it
            // unchanged, so a run of 6 broken only by such entries still counts once.
            bool isOutofBed = false;

            //正午から翌日の正午までが「1日」のデータになっているので
            //分割して配列へ格納しデータを集計対象に合わせて並び替えているところから開始する
            for (int index = 0; index < 420 && index < arrSleepData.Length; index++)
            {
                // The first pass covers indices 0 to 419, or fewer when the array is shorter.
                if (arrSleepData[index].Equals("1"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("2"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("3"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("4"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("5"))
                {
                    // Status 5 adds no sleep time but still ends an out-of-bed run.
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("6"))
                {
                    // Only the first 6 of a run increments outbed; e.g. 6,6,6,1,6 yields two
                    // episodes.
                    if (!isOutofBed)
                    {
                        isOutofBed = true;
                        outbed++;
                    }
                }
                else if (arrSleepData[index].Equals("7"))
                {
                    isOutofBed = false;
                }
            }

            // The second pass covers index 1140 to the end, so indices 420 to 1139 are never
            // counted, and an array of 1140 entries or fewer skips this pass. isOutofBed carries
            // over between passes, so a 6 at index 419 followed by a 6 at index 1140 counts as one
            // episode.
            for (int index = 1140; index < arrSleepData.Length; index++)
            {
                if (arrSleepData[index].Equals("1"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("2"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("3"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("4"))
                {
                    sleeptime++;
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("5"))
                {
                    isOutofBed = false;
                }
                else if (arrSleepData[index].Equals("6"))
                {
                    if (!isOutofBed)
                    {
                        isOutofBed = true;
                        outbed++;
                    }
                }
                else if (arrSleepData[index].Equals("7"))
                {
                    isOutofBed = false;
                }
            }
            // Both outputs are overwritten rather than added to, so the caller's starting values
            // do not affect the result.
            sleep_time = sleeptime;
            outofbed = outbed;
        }

        /// <summary>
        /// URLからサーバー経由でデータを取得する
        /// </summary>
        private string getHttpServerData(string url)
        {

            // Stays empty when the request fails, and the caller then hands the empty text to JSON
            // deserialization.
            var result = string.Empty;
            WebRequest req = WebRequest.Create(url);
            // The 1000 millisecond limit applies to GetResponse below. The constructor waits on
            // each of these calls in turn.
            req.Timeout = 1000;

            try
            {
                Stream respst = req.GetResponse().GetResponseStream();
                if (respst != null)
                {
                    using (StreamReader sr = new StreamReader(respst))
                    {
                        // Lines are joined without their line breaks; for JSON text this removes
                        // only whitespace between tokens.
                        while (sr.Peek() > -1)
                        {
                            result += sr.ReadLine();
                        }
                    }
                }
                Console.ReadLine();
            }
            catch (Exception e)
            {
                // Any failure, a timeout included, is written to the console, and whatever was
                // read so far, often nothing, is returned instead of throwing.
                Console.WriteLine(e.Message);
            }

            return result;
        }
    }
}
