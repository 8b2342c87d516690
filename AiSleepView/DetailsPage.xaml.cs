/*
 * Builds a one-day sleep detail page when the application properties carry a selected record. The
 * constructor reads connection settings from an ini file and requests that day's report from a
 * JSON web service. It then lays out a title, a legend, a 24-hour colored sleep band, a sleep-time
 * total, two rating images and two WinForms bar charts of the HR and RR series. The shared
 * timeIndex field selects one 60-entry hour window: the Prev and Next handlers move it, redraw
 * both charts and copy them into WPF images, and the chart's PostPaint handler uses it to place
 * matching green outlines on the day chart and on the sleep band. The parsed series and their 144
 * bucket averages stay in fields so the handlers can redraw without another request, and the two
 * grids are exported through DetailsMainGrid and DetailsTargetGrid once a report body has been
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using Newtonsoft.Json;

using AiSleepView.Common;

namespace AiSleepView
{
    /// <summary>
    /// DetailsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailsPage : Page
    {
        //  睡眠状態カラーコード
        private String[] SLEEP_STATUS_COLOR_CODE = { "#3949AB", "#1E88E5", "#AB47BC", "#1976D2", "#4CAF50", "#DDDDDD", "#AAAAAA" };

        //  表紙マージン
        private const int TOP_MARGIN = 30;
        //  罫線マージン
        private const int LEFT_MARGIN = 10;
        //  睡眠グラフマージン
        private const int CANVAS_TOP_MARGIN = 40;
        //  カーソル移動単位
        private const int CAT_WAVE_DATA = 60;

        //  設定情報
        private string _server_host;
        /// <summary>
        /// These settings are read once in the constructor and used only to build the report
        /// request URI; they stay null when no DETAILS property is set.
        /// </summary>
        private string _home_id;
        private string _user_login;
        private string _user_pass;
        private string _webapi_scheme;

        //  印刷データ格納
        private Grid[] detailsMainGrid;
        /// <summary>
        /// Both arrays are created with one slot in the constructor, and that slot is filled only
        /// after a report body deserializes to a non-null object; without a DETAILS property the
        /// arrays themselves stay null.
        /// </summary>
        public Grid[] DetailsMainGrid
        {
            get { return detailsMainGrid; }
            set { detailsMainGrid = value; }
        }
        /// <summary>
        /// Holds gd_target, the area with the header, legend, band and totals, as opposed to
        /// gd_main, which also receives the border.
        /// </summary>
        private Grid[] detailsTargetGrid;
        public Grid[] DetailsTargetGrid
        {
            get { return detailsTargetGrid; }
            set { detailsTargetGrid = value; }
        }

        /// <summary>
        /// Raw HR and RR series. They start as 1440 zeros and are replaced by the parsed server
        /// lists, whose length then decides how many hour windows bt_Next_Click allows (length /
        /// 60).
        /// </summary>
        int[] int_HR = new int[1440];
        int[] int_RR = new int[1440];
        /// <summary>
        /// Averages of each 10-entry bucket of int_HR and int_RR, filled in the constructor and
        /// reused by both button handlers to redraw the day chart.
        /// </summary>
        int[] int_HR1 = new int[144];
        int[] int_RR1 = new int[144];
        /// <summary>
        /// Index of the hour window shown in chartBarGraph2: window k covers entries k*60 to
        /// k*60+59 and is labelled as starting at 12:00 plus k hours. chart_PostPaint and
        /// sleep_graph_view read it to place their outlines.
        /// </summary>
        int timeIndex;
        Report report;
        /// <summary>
        /// Null until the constructor builds the sleep band; chart_PostPaint checks it before
        /// moving the band outline.
        /// </summary>
        Canvas cvSleepGph;

        /// <summary>
        /// Does all loading and layout synchronously: settings, one HTTP request with a one-second
        /// timeout, parsing and drawing. Nothing is built unless Application.Current.Properties
        /// holds a DETAILS object, and a response that deserializes to null leaves the header
        /// without any per-day row and the grids unexported.
        /// </summary>
        public DetailsPage()
        {
            InitializeComponent();

            // Subscribed before any drawing, so each paint of chartBarGraph1 draws the hour
            // outline.
            chartBarGraph1.PostPaint += chart_PostPaint;

            // Without this property the fields keep their initial values and both grid arrays stay
            // null.
            if (Application.Current.Properties["DETAILS"] != null)
            {
                //  設定情報取得
                string ini_path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CS1000View\\CS1000View.ini");
                // 設定ファイルデレクトリ作成
                string target_folder = System.IO.Path.GetDirectoryName(ini_path);
                // Created up front so the folder exists before IniFile is constructed on the path
                // inside it.
                if (!Directory.Exists(target_folder))
                {
                    Directory.CreateDirectory(target_folder);
                }
                IniFile inifile = new IniFile(ini_path);
                _server_host = inifile.GetValue("SETTING", "SERVER_HOST", "sleep-monitor.example");
                _home_id = inifile.GetValue("SETTING", "HOME_ID", "");
                _user_login = inifile.GetValue("SETTING", "USER_ID", "");
                _user_pass = inifile.GetValue("SETTING", "USER_PW", "");
                // Any USE_HTTPS value other than "true", in any letter case, selects plain http;
                // the "True" passed as the third argument is the value compared when the key gives
                // nothing else.
                if (inifile.GetValue("SETTING", "USE_HTTPS", "True").ToUpper() == "TRUE")
                {
                    _webapi_scheme = "https";
                }
                else
                {
                    _webapi_scheme = "http";
                }

                // This date selects which day's report is requested, and it is also shown in the
                // date label.
                DateTime dTime = Convert.ToDateTime(Application.Current.Properties["DETAILS_DATE"]);

                detailsMainGrid = new Grid[1];
                detailsTargetGrid = new Grid[1];

                // The cast throws if the property holds another type.
                DetailsData details = (DetailsData)Application.Current.Properties["DETAILS"];

                //  詳細IDを表示ID変換
                var strlist = details.ID.Split('_');
                string number = "";
                // The display number is the second underscore-separated part of the ID: an ID of
                // "A_12" gives "12". An ID without an underscore leaves number empty, so the
                // request carries an empty user_no.
                if (strlist.Length > 1)
                {
                    number = strlist[1];
                }

                // 罫線
                var myBorder = new Border();
                myBorder.BorderBrush = Brushes.Black;
                myBorder.BorderThickness = new Thickness(1, 1, 1, 1);

                // ページ全体グリッド
                gd_main.Width = 1123;
                gd_main.Height = 794;
                // Page grid and target grid get the same fixed size; gd_main keeps 5-pixel top and
                // bottom margins while gd_target has none.
                gd_main.Margin = new Thickness(0, 5, 0, 5);

                // 印刷対象グリッド
                gd_target.Width = 1123;
                gd_target.Height = 794;
                gd_target.Margin = new Thickness(0, 0, 0, 0);


                // 表題【印刷対象の枠の外】
                Label StjLabel = new Label();
                StjLabel.Content = details.RoomName + "　" + details.Name;
                StjLabel.Height = 45;
                StjLabel.Margin = new Thickness(0, TOP_MARGIN, 0, 0);
                StjLabel.VerticalAlignment = VerticalAlignment.Top;
                StjLabel.FontSize = 22;
                StjLabel.FontWeight = FontWeights.Bold;
                StjLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                StjLabel.VerticalContentAlignment = VerticalAlignment.Center;

                // 睡眠の種類【凡例】
                Rectangle recColor1 = new Rectangle();
                SolidColorBrush brushColor1 = new SolidColorBrush();
                BrushConverter convColor1 = new BrushConverter();
                recColor1.VerticalAlignment = VerticalAlignment.Top;
                recColor1.HorizontalAlignment = HorizontalAlignment.Left;
                // BrushConverter turns the hex color string into a SolidColorBrush, which the cast
                // relies on; brushColor1 is reused for all seven swatches.
                brushColor1 = (SolidColorBrush)convColor1.ConvertFrom(SLEEP_STATUS_COLOR_CODE[0]);
                recColor1.Fill = brushColor1;
                recColor1.Width = 35;
                recColor1.Height = 25;
                recColor1.Margin = new Thickness(125, 70, 0, 0);
                recColor1.Stroke = Brushes.Black;
                Label LegendLabel1 = new Label();
                LegendLabel1.Content = "深い睡眠";
                LegendLabel1.Height = 45;
                LegendLabel1.Margin = new Thickness(165, 70, 0, 0);
                LegendLabel1.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel1.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor2 = new Rectangle();
                BrushConverter convColor2 = new BrushConverter();
                recColor2.VerticalAlignment = VerticalAlignment.Top;
                recColor2.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor2.ConvertFrom(SLEEP_STATUS_COLOR_CODE[1]);
                recColor2.Fill = brushColor1;
                recColor2.Width = 35;
                recColor2.Height = 25;
                recColor2.Margin = new Thickness(225, 70, 0, 0);
                recColor2.Stroke = Brushes.Black;
                Label LegendLabel2 = new Label();
                LegendLabel2.Content = "浅い睡眠";
                LegendLabel2.Height = 45;
                LegendLabel2.Margin = new Thickness(265, 70, 0, 0);
                LegendLabel2.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel2.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor3 = new Rectangle();
                BrushConverter convColor3 = new BrushConverter();
                recColor3.VerticalAlignment = VerticalAlignment.Top;
                recColor3.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor3.ConvertFrom(SLEEP_STATUS_COLOR_CODE[2]);
                recColor3.Fill = brushColor1;
                recColor3.Width = 35;
                recColor3.Height = 25;
                recColor3.Margin = new Thickness(325, 70, 0, 0);
                recColor3.Stroke = Brushes.Black;
                Label LegendLabel3 = new Label();
                LegendLabel3.Content = "REM睡眠";
                LegendLabel3.Height = 45;
                LegendLabel3.Margin = new Thickness(365, 70, 0, 0);
                LegendLabel3.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel3.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor4 = new Rectangle();
                BrushConverter convColor4 = new BrushConverter();
                recColor4.VerticalAlignment = VerticalAlignment.Top;
                recColor4.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor4.ConvertFrom(SLEEP_STATUS_COLOR_CODE[3]);
                recColor4.Fill = brushColor1;
                recColor4.Width = 35;
                recColor4.Height = 25;
                recColor4.Margin = new Thickness(425, 70, 0, 0);
                recColor4.Stroke = Brushes.Black;
                Label LegendLabel4 = new Label();
                LegendLabel4.Content = "睡眠";
                LegendLabel4.Height = 45;
                LegendLabel4.Margin = new Thickness(465, 70, 0, 0);
                LegendLabel4.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel4.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor5 = new Rectangle();
                BrushConverter convColor5 = new BrushConverter();
                recColor5.VerticalAlignment = VerticalAlignment.Top;
                recColor5.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor5.ConvertFrom(SLEEP_STATUS_COLOR_CODE[4]);
                recColor5.Fill = brushColor1;
                recColor5.Width = 35;
                recColor5.Height = 25;
                recColor5.Margin = new Thickness(525, 70, 0, 0);
                recColor5.Stroke = Brushes.Black;
                Label LegendLabel5 = new Label();
                LegendLabel5.Content = "覚醒";
                LegendLabel5.Height = 45;
                LegendLabel5.Margin = new Thickness(565, 70, 0, 0);
                LegendLabel5.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel5.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor6 = new Rectangle();
                BrushConverter convColor6 = new BrushConverter();
                recColor6.VerticalAlignment = VerticalAlignment.Top;
                recColor6.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor6.ConvertFrom(SLEEP_STATUS_COLOR_CODE[5]);
                recColor6.Fill = brushColor1;
                recColor6.Width = 35;
                recColor6.Height = 25;
                recColor6.Margin = new Thickness(625, 70, 0, 0);
                recColor6.Stroke = Brushes.Black;
                Label LegendLabel6 = new Label();
                LegendLabel6.Content = "離床";
                LegendLabel6.Height = 45;
                LegendLabel6.Margin = new Thickness(665, 70, 0, 0);
                LegendLabel6.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel6.FontWeight = FontWeights.Bold;

                // 睡眠の種類【凡例】
                Rectangle recColor7 = new Rectangle();
                BrushConverter convColor7 = new BrushConverter();
                recColor7.VerticalAlignment = VerticalAlignment.Top;
                recColor7.HorizontalAlignment = HorizontalAlignment.Left;
                brushColor1 = (SolidColorBrush)convColor7.ConvertFrom(SLEEP_STATUS_COLOR_CODE[6]);
                recColor7.Fill = brushColor1;
                recColor7.Width = 35;
                recColor7.Height = 25;
                recColor7.Margin = new Thickness(725, 70, 0, 0);
                recColor7.Stroke = Brushes.Black;
                Label LegendLabel7 = new Label();
                LegendLabel7.Content = "測定なし";
                LegendLabel7.Height = 45;
                LegendLabel7.Margin = new Thickness(765, 70, 0, 0);
                LegendLabel7.VerticalAlignment = VerticalAlignment.Top;
                LegendLabel7.FontWeight = FontWeights.Bold;

                // 時刻目盛
                Label timeLabel = new Label();
                // Nine times at three-hour steps over 24 hours starting at 12:00; their positions
                // come only from the padding spaces and the font size.
                timeLabel.Content = "12:00                   15:00                  18:00                  21:00                  00:00                    03:00                    06:00                   09:00                  12:00";
                timeLabel.Width = 760;
                timeLabel.Height = 31;
                timeLabel.Margin = new Thickness(125, 110, 0, 0);
                timeLabel.HorizontalAlignment = HorizontalAlignment.Left;
                timeLabel.VerticalAlignment = VerticalAlignment.Top;
                timeLabel.FontSize = 12;

                // 目盛線
                Label scaleLabel = new Label();
                // Tick marks are spaced the same way, by runs of spaces between the bar
                // characters.
                scaleLabel.Content = "|                          |                          |                          |                          |                            |                            |                          |                          |";
                scaleLabel.Width = 738;
                scaleLabel.Height = 31;
                scaleLabel.Margin = new Thickness(138, 135, 0, 0);
                scaleLabel.HorizontalAlignment = HorizontalAlignment.Left;
                scaleLabel.VerticalAlignment = VerticalAlignment.Top;
                scaleLabel.FontSize = 12;

                // 睡眠時間（離床回数）【見出し】
                Label recordLabel = new Label();
                recordLabel.Content = "睡眠時間\n(離床回数)";
                recordLabel.Width = 760;
                recordLabel.Height = 35;
                recordLabel.Margin = new Thickness(880, 110, 0, 0);
                recordLabel.HorizontalAlignment = HorizontalAlignment.Left;
                recordLabel.VerticalAlignment = VerticalAlignment.Top;
                recordLabel.FontSize = 9;
                recordLabel.FontWeight = FontWeights.Bold;

                // 睡眠クオリティ【見出し】
                Label qualityLabel = new Label();
                qualityLabel.Content = "睡眠クオリティ";
                qualityLabel.Width = 760;
                qualityLabel.Height = 31;
                qualityLabel.Margin = new Thickness(940, 110, 0, 0);
                qualityLabel.HorizontalAlignment = HorizontalAlignment.Left;
                qualityLabel.VerticalAlignment = VerticalAlignment.Top;
                qualityLabel.FontSize = 9;
                qualityLabel.FontWeight = FontWeights.Bold;

                // ゆらぎ健康度【見出し】
                Label fluctuationLabel = new Label();
                fluctuationLabel.Content = "ゆらぎ健康度";
                fluctuationLabel.Width = 760;
                fluctuationLabel.Height = 31;
                fluctuationLabel.Margin = new Thickness(1000, 110, 0, 0);
                fluctuationLabel.HorizontalAlignment = HorizontalAlignment.Left;
                fluctuationLabel.VerticalAlignment = VerticalAlignment.Top;
                fluctuationLabel.FontSize = 9;
                fluctuationLabel.FontWeight = FontWeights.Bold;

                // The header elements are added before the request, so they appear even when no
                // report data arrives.
                gd_target.Children.Add(StjLabel);
                gd_target.Children.Add(recColor1);
                gd_target.Children.Add(LegendLabel1);
                gd_target.Children.Add(recColor2);
                gd_target.Children.Add(LegendLabel2);
                gd_target.Children.Add(recColor3);
                gd_target.Children.Add(LegendLabel3);
                gd_target.Children.Add(recColor4);
                gd_target.Children.Add(LegendLabel4);
                gd_target.Children.Add(recColor5);
                gd_target.Children.Add(LegendLabel5);
                gd_target.Children.Add(recColor6);
                gd_target.Children.Add(LegendLabel6);
                gd_target.Children.Add(recColor7);
                gd_target.Children.Add(LegendLabel7);
                gd_target.Children.Add(timeLabel);
                gd_target.Children.Add(scaleLabel);
                gd_target.Children.Add(recordLabel);
                gd_target.Children.Add(qualityLabel);
                gd_target.Children.Add(fluctuationLabel);

                // 日付表示

                int iYPos = 160;
                // The ddd pattern gives the current culture's short day name; strDate is the
                // yyyy-MM-dd form sent in the request.
                string strDate1 = dTime.ToString("MM月/dd日(ddd)");
                string strDate = dTime.ToString("yyyy-MM-dd");
                Label labelDate = new Label();
                labelDate.Content = strDate1;
                labelDate.Width = 125;
                labelDate.Height = 40;
                labelDate.Margin = new Thickness((LEFT_MARGIN + 12), iYPos, 0, 0);
                labelDate.HorizontalAlignment = HorizontalAlignment.Left;
                labelDate.VerticalAlignment = VerticalAlignment.Top;
                labelDate.FontSize = 12;

                // 睡眠グラフ 
                cvSleepGph = new Canvas();
                cvSleepGph.Width = 720;
                cvSleepGph.Height = 30;
                // Placed 145 pixels from the left in the row set by iYPos; column i of the band is
                // drawn at x = i inside it.
                cvSleepGph.Margin = new Thickness((LEFT_MARGIN + 135), iYPos, 0, 0);
                cvSleepGph.HorizontalAlignment = HorizontalAlignment.Left;
                cvSleepGph.VerticalAlignment = VerticalAlignment.Top;

                // 睡眠時間（離床回数）
                Label sleepLabel = new Label();
                sleepLabel.Width = 125;
                sleepLabel.Height = 40;
                // The total and the two rating images sit right of the band, under the three
                // headings placed at 880, 940 and 1000.
                sleepLabel.Margin = new Thickness(880, iYPos, 0, 0);
                sleepLabel.HorizontalAlignment = HorizontalAlignment.Left;
                sleepLabel.VerticalAlignment = VerticalAlignment.Top;
                sleepLabel.FontSize = 12;
                // 評価１
                Image statusImage1 = new Image();
                statusImage1.Width = 120;
                statusImage1.Height = 35;
                statusImage1.Margin = new Thickness(955, iYPos, 0, 0);
                statusImage1.HorizontalAlignment = HorizontalAlignment.Left;
                statusImage1.VerticalAlignment = VerticalAlignment.Top;
                // 評価２
                Image statusImage2 = new Image();
                statusImage2.Width = 120;
                statusImage2.Height = 35;
                statusImage2.Margin = new Thickness(1010, iYPos, 0, 0);
                statusImage2.HorizontalAlignment = HorizontalAlignment.Left;
                statusImage2.VerticalAlignment = VerticalAlignment.Top;

                //  データ取得
                string uri = _webapi_scheme + "://" + _server_host + "/sleep_monitor/home_monitor/json.php?q=report&type=report&home_id=" + _home_id + "&user_login=" + Uri.EscapeDataString(_user_login ?? "") + "&user_pass=" + Uri.EscapeDataString(_user_pass ?? "") + "&user_no=" + number + "&date=" + strDate;
                // getHttpServerData returns an empty string on any failure; an empty body
                // deserializes to null here and skips everything below.
                var json = JsonConvert.DeserializeObject<JsonReport>(getHttpServerData(uri));
                if (json != null)
                {
                    // code must be a numeric string or int.Parse throws. A non-200 code skips the
                    // data, but the empty date row is still added and the grids are exported
                    // below.
                    if (int.Parse(json.code) == 200)
                    {
                        // 睡眠クオリティ
                        if (json.data[0].SLEEP_QUALITY != null)
                        {
                            // SLEEP_QUALITY must parse as an integer. Scores of 51 and above show
                            // Status_No1, 26 to 50 show Status_No2, and 25 or less show
                            // Status_No8, so every integer gets an image; a null value leaves
                            // statusImage1 empty.
                            int sleepQuality = int.Parse(json.data[0].SLEEP_QUALITY);
                            string imagepath = "";
                            if (sleepQuality >= 51)
                                imagepath = "Resources/Status_No1.png";
                            else if (sleepQuality >= 26 && sleepQuality <= 50)
                                imagepath = "Resources/Status_No2.png";
                            else if (sleepQuality >= 16 && sleepQuality <= 25)
                                imagepath = "Resources/Status_No8.png";
                            else if (sleepQuality >= 6 && sleepQuality <= 15)
                                imagepath = "Resources/Status_No8.png";
                            else if (sleepQuality <= 5)
                                imagepath = "Resources/Status_No8.png";
                            var image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(imagepath, UriKind.Relative);
                            image.EndInit();
                            statusImage1.Source = image;
                        }

                        //  ゆらぎ健康度
                        if (json.data[0].FLUCTUATION != null)
                        {
                            double fluctuating = double.Parse(json.data[0].FLUCTUATION);
                            string imagepath = "";
                            // 0.8 to 1.0 shows Status_No1. Above 1.0, 0.7 up to 0.8, and below
                            // 0.7 show Status_No8. double.Parse uses the current culture, so the
                            // decimal separator must match it.
                            if (fluctuating > 1.0)
                                imagepath = "Resources/Status_No8.png";
                            else if (fluctuating >= 0.8 && fluctuating <= 1.0)
                                imagepath = "Resources/Status_No1.png";
                            else if (fluctuating >= 0.7 && fluctuating < 0.8)
                                imagepath = "Resources/Status_No8.png";
                            else if (fluctuating < 0.7)
                                imagepath = "Resources/Status_No8.png";
                            var image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(imagepath, UriKind.Relative);
                            image.EndInit();
                            statusImage2.Source = image;
                        }

                        // 睡眠時間
                        report = json.data[0];

                        // DATA is split into the codes that getSleepType and getSleepTime read; a
                        // null DATA throws here.
                        String[] arrtype = report.DATA.Split(',');
                        //  睡眠グラフ視点数
                        int gph_cnt = (int)(arrtype.Length / cvSleepGph.Width);
                        if (gph_cnt == 0) gph_cnt = 1;
                        // キャンパスに色分け表示
                        int index = 0;
                        String colorCode;

                        // Stops at 720 columns or when the next whole chunk would run past the
                        // data, so Array.Copy never reads beyond arrtype.
                        for (int i = 0; i < (int)cvSleepGph.Width && index + gph_cnt <= arrtype.Length; i++)
                        {
                            Line line = new Line();
                            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 176, 240));

                            // Each chunk holds the gph_cnt entries starting at index, and index
                            // then advances by the same count, so chunks never overlap.
                            string[] stepdata = new string[gph_cnt];
                            // With fewer than 720 entries the band stops after the last one,
                            // and the remaining columns stay empty.
                            Array.Copy(arrtype, index, stepdata, 0, gph_cnt);
                            // The column takes the most frequent code of its chunk; for example,
                            // the chunk {"2","3"} ties and gives index 1, the lower one.
                            int typeN = getSleepType(stepdata);
                            index += gph_cnt;

                            // typeN is always 0 to 6, so it indexes one of the seven colors.
                            colorCode = SLEEP_STATUS_COLOR_CODE[typeN];

                            SolidColorBrush brushColor2 = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);
                            line.Stroke = brushColor2;
                            // Each column is a vertical line at x = i, running from near the top
                            // to the full canvas height.
                            line.X1 = i;
                            line.Y1 = 1;
                            line.X2 = i;
                            line.Y2 = cvSleepGph.Height;
                            line.SnapsToDevicePixels = true;
                            // Aliased edges with device-pixel snapping keep neighbouring columns
                            // as solid colors, without anti-aliased blending.
                            line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                            line.StrokeThickness = 1.5;
                            cvSleepGph.Children.Add(line);
                        }

                        // 睡眠心拍と呼吸数
                        if (report.HR != "" && report.HR != null)
                        {
                            string[] strHR = report.HR.Split(',');
                            int_HR = strHR.Select(s => int.Parse(s)).ToArray();
                        }
                        else
                        {
                            int_HR = new int[1440];
                        }

                        if (report.RR != "" && report.RR != null)
                        {
                            string[] strRR = report.RR.Split(',');
                            int_RR = strRR.Select(s => int.Parse(s)).ToArray();
                        }
                        else
                        {
                            int_RR = new int[1440];
                        }
                        // Builds 144 buckets of LEFT_MARGIN (10) consecutive entries each,
                        // averaging only values above zero. Entries 72, 0 and 70 followed by seven
                        // zeros give (72 + 70) / 2 = 71, with integer division truncating.
                        for (int i = 0; i < 144; i++)
                        {
                            int cntP = 0;
                            int cntY = 0;
                            int sumstepP = 0;
                            int sumstepY = 0;
                            for (int j = 0; j < LEFT_MARGIN; j++)
                            {

                                // Stops the bucket early when either series is shorter than the
                                // bucket's range, so buckets past the end become 0.
                                if (i * LEFT_MARGIN + j >= int_HR.Length || i * LEFT_MARGIN + j >= int_RR.Length)
                                {
                                    break;
                                }
                                if (int_HR[i * LEFT_MARGIN + j] > 0)
                                {
                                    sumstepP += int_HR[i * LEFT_MARGIN + j];
                                    cntP++;
                                }
                                if (int_RR[i * LEFT_MARGIN + j] > 0)
                                {
                                    sumstepY += int_RR[i * LEFT_MARGIN + j];
                                    cntY++;
                                }
                            }
                            // Only positive values are added, so the count is non-zero whenever
                            // this division runs.
                            if (sumstepP > 0)
                            {
                                int_HR1[i] = sumstepP / cntP;
                            }
                            else
                            {
                                int_HR1[i] = 0;
                            }
                            if (sumstepY > 0)
                            {
                                int_RR1[i] = sumstepY / cntY;
                            }
                            else
                            {
                                int_RR1[i] = 0;
                            }
                        }

                        //  心拍呼吸数グラフ描画

                        BarGraph graphHR = new BarGraph(chartBarGraph1);
                        graphHR.Xmax = 145;
                        graphHR.Xstart = 6;
                        int[] int_Xpt = { 0, 35, 71, 107, 142, 179, 217, 252, 289 };
                        string[] str_time = { "12:00", "15:00", "18:00", "21:00", "00:00", "03:00", "06:00", "09:00", "12:00" };
                        graphHR.drawBarGraph(int_HR1, int_RR1, int_Xpt, str_time);
                        //  行動パターングラフ描画準備
                        int[] hourHR = new int[CAT_WAVE_DATA];
                        int[] hourRR = new int[CAT_WAVE_DATA];
                        // Starts at the first hour window, entries 0 to 59, labelled 12:00 to
                        // 13:00.
                        timeIndex = 0;
                        tb_hh_rr_time.Text = "12:00 ～ 13:00";
                        // Both series must have at least 60 entries here or Array.Copy throws; the
                        // zero-filled default of 1440 meets that.
                        Array.Copy(int_HR, timeIndex, hourHR, 0, CAT_WAVE_DATA);
                        Array.Copy(int_RR, timeIndex, hourRR, 0, CAT_WAVE_DATA);

                        // Fills short gaps of zeros in place with the last value before them.
                        // Tracing 70, 0, 0, 75: at i = 1 the scan finds 75 after one zero and sets
                        // 70; at i = 2 the next value is non-zero, so it also becomes 70, giving
                        // 70, 70, 70, 75. Zeros at index 0, at the last index, or in a gap that
                        // runs to the end of the window stay zero.
                        for (int i = 0; i < CAT_WAVE_DATA; i++)
                        {
                            if (hourHR[i] == 0 && i + 1 < CAT_WAVE_DATA)
                            {
                                if (hourHR[i + 1] != 0)
                                {
                                    if (i > 0)
                                    {
                                        hourHR[i] = hourHR[i - 1];
                                    }
                                }
                                else
                                {
                                    int cntZ = 0;
                                    for (int j = i + 1; j < CAT_WAVE_DATA; j++)
                                    {
                                        if (hourHR[j] == 0)
                                        {
                                            cntZ++;
                                        }
                                        else
                                        {
                                            if (i > 0)
                                            {
                                                hourHR[i] = hourHR[i - 1];
                                            }
                                            break;
                                        }
                                        // After four further zeros the gap counts as too long: i
                                        // jumps to j and the loop resumes past it. The remaining
                                        // zeros of that gap copy a zero neighbour, so a gap of
                                        // five or more stays zero.
                                        if (cntZ >= 4)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The same gap filling, applied to the RR window.
                        for (int i = 0; i < CAT_WAVE_DATA; i++)
                        {
                            if (hourRR[i] == 0 && i + 1 < CAT_WAVE_DATA)
                            {
                                if (hourRR[i + 1] != 0)
                                {
                                    if (i > 0)
                                    {
                                        hourRR[i] = hourRR[i - 1];
                                    }
                                }
                                else
                                {
                                    int cntZ = 0;
                                    for (int j = i + 1; j < CAT_WAVE_DATA; j++)
                                    {
                                        if (hourRR[j] == 0)
                                        {
                                            cntZ++;
                                        }
                                        else
                                        {
                                            if (i > 0)
                                            {
                                                hourRR[i] = hourRR[i - 1];
                                            }
                                            break;
                                        }
                                        if (cntZ >= 4)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Hour chart of the first window, with the 10-minute labels written out
                        // for 12:00.
                        BarGraph graphHR2 = new BarGraph(chartBarGraph2);
                        graphHR2.Xmax = 61;
                        graphHR2.Xstart = 4;
                        int[] int_Xpt2 = { 0, 19, 39, 59, 79, 99, 119 };
                        string[] str_time2 = { "12:00", "12:10", "12:20", "12:30", "12:40", "12:50", "13:00" };
                        // hourHR and hourRR are the gap-filled copies; int_HR and int_RR
                        // themselves are left unchanged.
                        graphHR2.drawBarGraph(hourHR, hourRR, int_Xpt2, str_time2);

                        // 睡眠時間と離床回数取得
                        int sleepTotalTime = 0;
                        int outofBedCount = 0;
                        // The locally counted sleep entries and bed exits are added to the
                        // server's SLEEP_TIME and OUT_BED totals below.
                        getSleepTime(arrtype, out sleepTotalTime, out outofBedCount);

                        int iHH = 0;
                        int iMM = 0;
                        // Treated as minutes: 95 from the server plus 40 counted here gives 135,
                        // shown as 02:15.
                        int iSleepTime = int.Parse(json.data[0].SLEEP_TIME) + sleepTotalTime;
                        // Totals of 60 or more are split into hours and a remainder; below 60 the
                        // hours stay 0.
                        if (iSleepTime >= CAT_WAVE_DATA)
                        {
                            iHH = iSleepTime / CAT_WAVE_DATA;
                            iMM = iSleepTime - iHH * CAT_WAVE_DATA;
                        }
                        else
                        {
                            iMM = iSleepTime;
                        }

                        // OUT_BED must parse as an integer; the local exit count is added to it.
                        int iOB = int.Parse(json.data[0].OUT_BED) + outofBedCount;

                        // Gives text such as 02:15(3); hour values of 100 or more print all their
                        // digits.
                        sleepLabel.Content = string.Format("{0:D2}", iHH) + ":" + string.Format("{0:D2}", iMM) + "(" + iOB.ToString() + ")";
                    }

                    // グリッドに各項目を追加
                    gd_target.Children.Add(labelDate);
                    gd_target.Children.Add(cvSleepGph);
                    gd_target.Children.Add(sleepLabel);
                    gd_target.Children.Add(statusImage1);
                    gd_target.Children.Add(statusImage2);

                    // ページ全体グリッドに罫線を追加
                    gd_main.Children.Add(myBorder);

                    // The grids are exported only on this path.
                    detailsMainGrid[0] = gd_main;
                    detailsTargetGrid[0] = gd_target;
                }
            }
        }
        /// <summary>
        /// Returns the 0-based index of the most frequent code in the chunk, with code "1" counted
        /// at 0 through code "7" at 6. Strings outside "1" to "7" are ignored, and a chunk
        /// containing none of them returns 0.
        /// </summary>
        private int getSleepType(string[] arrtype)
        {
            int[] timesleepType = new int[7];
            // Set only by codes "1" to "6".
            bool measured = false;
            for (int i = 0; i < arrtype.Length; i++)
            {
                if (arrtype[i].Equals("1"))
                {
                    timesleepType[0]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("2"))
                {
                    timesleepType[1]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("3"))
                {
                    timesleepType[2]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("4"))
                {
                    timesleepType[3]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("5"))
                {
                    timesleepType[4]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("6"))
                {
                    timesleepType[5]++;
                    measured = true;
                    continue;
                }
                if (arrtype[i].Equals("7"))
                {
                    timesleepType[6]++;
                    continue;
                }
            }
            // Any measured code outvotes "7": the chunk {"7", "7", "2"} drops the two "7" counts
            // and returns 1, while {"7", "7"} returns 6.
            if (measured)
            {
                timesleepType[6] = 0;
            }
            int max = timesleepType.Max();
            // IndexOf finds the first maximum, so ties go to the lower index.
            return timesleepType.ToList().IndexOf(max);
        }
        /*睡眠時間 離床回数の計算*/
        void getSleepTime(string[] arrSleepData, out int sleep_time, out int outofbed)
        {
            // Counts entries with codes "1" to "4" as sleep and each run of consecutive "6"
            // entries as one bed exit. Only indexes 0 to 419 and 1140 to the end are scanned;
            // entries 420 to 1139 are ignored.
            int cntY = 0;
            int cntR = 0;
            bool isOutofBed = false;
            // Also bounded by the array length, so shorter data simply ends the scan.
            for (int j = 0; j < 420 && j < arrSleepData.Length; j++)
            {
                switch (arrSleepData[j])
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        //睡眠
                        cntY++;
                        // Any sleep code, "5" or "7" ends a "6" run, so the next "6" starts a new
                        // exit; values outside "1" to "7" leave the run state unchanged.
                        isOutofBed = false;
                        break;
                    case "5":
                        //覚醒
                        isOutofBed = false;
                        break;
                    case "6":
                        //離床
                        if (!isOutofBed)
                        {
                            // For 6, 6, 5, 6: the first "6" counts, the second belongs to the same
                            // run, "5" ends that run, and the last "6" counts again, giving two
                            // exits.
                            isOutofBed = true;
                            cntR++;
                        }
                        break;
                    case "7":
                        isOutofBed = false;
                        break;
                }
            }
            // isOutofBed carries over from the first range, so a "6" at index 419 followed by a
            // "6" at index 1140 counts once. With 1140 entries or fewer this loop does not run.
            for (int j = 1140; j < arrSleepData.Length; j++)
            {
                switch (arrSleepData[j])
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        //睡眠
                        cntY++;
                        isOutofBed = false;
                        break;
                    case "5":
                        //覚醒
                        isOutofBed = false;
                        break;
                    case "6":
                        //離床
                        if (!isOutofBed)
                        {
                            isOutofBed = true;
                            cntR++;
                        }
                        break;
                    case "7":
                        isOutofBed = false;
                        break;
                }
            }
            //合計を出す
            sleep_time = cntY;
            outofbed = cntR;
        }
        /// <summary>
        ///     指定サーバーから指定URLのHTTPレスポンス文字列を取得する
        /// </summary>
        private string getHttpServerData(string url)
        {
            // Returns an empty string on timeout or any error. The body's lines are joined into
            // one string.
            string strResult = string.Empty;

            // HttpWebRequestの作成
            System.Net.WebRequest req = WebRequest.Create(url);
            // タイムアウトを1秒に設定
            req.Timeout = 1000;

            // The request is sent and read inside the try, so a timeout, an HTTP error status or a
            // read failure all end in the catch with whatever text was read so far.
            try
            {
                // サーバーからの応答を受信するためのStreamを取得
                Stream st = req.GetResponse().GetResponseStream();

                // 取得したReaderでリソースを読み込みreturn文字列に代入
                if (null != st)
                {
                    // Disposing the reader also closes the response stream.
                    using (StreamReader readerStream = new StreamReader(st))
                    {
                        // Peek returns -1 at the end of the stream, and ReadLine drops each line
                        // break.
                        while (readerStream.Peek() > -1)
                        {
                            strResult += readerStream.ReadLine();
                        }
                    }
                }

                // 通信終了
                Console.ReadLine();
            }
            catch (Exception e)
            {
                // The exception is only written to the console; the caller sees an empty or
                // partial string.
                Console.WriteLine(e.Message);
            }

            return strResult;
        }
        /// <summary>
        /// Moves one hour window back, never below 0, then redraws the hour chart from that window
        /// and the day chart, and copies both into image2 and image1.
        /// </summary>
        private void bt_Prev_Click(object sender, RoutedEventArgs e)
        {
            int[] hourHR = new int[CAT_WAVE_DATA];
            int[] hourRR = new int[CAT_WAVE_DATA];
            if (timeIndex > 0)
                timeIndex--;
            // Window k starts at 12 + k o'clock, wrapped past 23: k = 13 gives 25 - 24 = 1, shown
            // as "1:00 ～ 2:00" without zero padding.
            int hh = 12 + timeIndex;
            int hh2 = hh + 1;
            if (hh > 23)
                hh -= 24;

            if (hh2 > 23)
                hh2 -= 24;
            tb_hh_rr_time.Text = hh + ":00 ～ " + hh2 + ":00";
            // Copies entries timeIndex*60 to timeIndex*60+59; both series must reach that far or
            // Array.Copy throws.
            Array.Copy(int_HR, timeIndex * CAT_WAVE_DATA, hourHR, 0, CAT_WAVE_DATA);
            Array.Copy(int_RR, timeIndex * CAT_WAVE_DATA, hourRR, 0, CAT_WAVE_DATA);
            BarGraph graphHR2 = new BarGraph(chartBarGraph2);
            graphHR2.Xmax = 61;
            graphHR2.Xstart = 4;
            int[] int_Xpt2 = { 0, 19, 39, 59, 79, 99, 119 };
            // Tick labels for the window at 10-minute steps, for example 1:00, 1:10 and so on up
            // to 2:00.
            string[] str_time2 = { hh + ":00", hh + ":10", hh + ":20", hh + ":30", hh + ":40", hh + ":50", hh2 + ":00" };
            graphHR2.drawBarGraph(hourHR, hourRR, int_Xpt2, str_time2);

            // 行動パターン グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(chartBarGraph2.Width, chartBarGraph2.Height);
            chartBarGraph2.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, chartBarGraph2.Width, chartBarGraph2.Height));
            using (Stream st = new MemoryStream())
            {
                image.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                // OnLoad makes the image decode fully during EndInit, so the stream can be closed
                // and the GDI+ bitmap disposed right after.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image2.Source = bitmapimage;
                st.Close();
            }
            image.Dispose();

            // The day chart is redrawn and captured after timeIndex changes, so chart_PostPaint
            // places its outlines from the new value.
            BarGraph graphHR = new BarGraph(chartBarGraph1);
            graphHR.Xmax = 145;
            graphHR.Xstart = 6;
            int[] int_Xpt = { 0, 35, 71, 107, 142, 179, 217, 252, 289 };
            string[] str_time = { "12:00", "15:00", "18:00", "21:00", "00:00", "03:00", "06:00", "09:00", "12:00" };
            graphHR.drawBarGraph(int_HR1, int_RR1, int_Xpt, str_time);

            // 睡眠工程 グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap(chartBarGraph1.Width, chartBarGraph1.Height);
            chartBarGraph1.DrawToBitmap(bitmap1, new System.Drawing.Rectangle(0, 0, chartBarGraph1.Width, chartBarGraph1.Height));
            using (Stream st = new MemoryStream())
            {
                bitmap1.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image1.Source = bitmapimage;
                st.Close();
            }
            bitmap1.Dispose();

        }

        /// <summary>
        /// Moves one window forward, up to the last whole hour of int_HR, then redraws and copies
        /// both charts the same way as bt_Prev_Click.
        /// </summary>
        private void bt_Next_Click(object sender, RoutedEventArgs e)
        {
            int[] hourHR = new int[CAT_WAVE_DATA];
            int[] hourRR = new int[CAT_WAVE_DATA];
            // With 1440 entries end is 24, so timeIndex stops at 23. The bound comes from int_HR
            // only.
            int end = int_HR.Count() / CAT_WAVE_DATA;
            if (timeIndex < end - 1)
                timeIndex++;
            // timeIndex 23 gives hh = 35 - 24 = 11 and hh2 = 36 - 24 = 12, shown as "11:00 ～
            // 12:00".
            int hh = 12 + timeIndex;
            int hh2 = hh + 1;
            if (hh > 23)
                hh -= 24;
            if (hh2 > 23)
                hh2 -= 24;
            tb_hh_rr_time.Text = hh + ":00 ～ " + hh2 + ":00";
            Array.Copy(int_HR, timeIndex * CAT_WAVE_DATA, hourHR, 0, CAT_WAVE_DATA);
            Array.Copy(int_RR, timeIndex * CAT_WAVE_DATA, hourRR, 0, CAT_WAVE_DATA);
            BarGraph graphHR2 = new BarGraph(chartBarGraph2);
            graphHR2.Xmax = 61;
            graphHR2.Xstart = 4;
            int[] int_Xpt2 = { 0, 19, 39, 59, 79, 99, 119 };
            string[] str_time2 = { hh + ":00", hh + ":10", hh + ":20", hh + ":30", hh + ":40", hh + ":50", hh2 + ":00" };
            graphHR2.drawBarGraph(hourHR, hourRR, int_Xpt2, str_time2);

            // 行動パターン グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(chartBarGraph2.Width, chartBarGraph2.Height);
            chartBarGraph2.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, chartBarGraph2.Width, chartBarGraph2.Height));
            using (Stream st = new MemoryStream())
            {
                image.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image2.Source = bitmapimage;
                st.Close();
            }
            image.Dispose();

            BarGraph graphHR = new BarGraph(chartBarGraph1);
            graphHR.Xmax = 145;
            graphHR.Xstart = 6;
            int[] int_Xpt = { 0, 35, 71, 107, 142, 179, 217, 252, 289 };
            string[] str_time = { "12:00", "15:00", "18:00", "21:00", "00:00", "03:00", "06:00", "09:00", "12:00" };
            graphHR.drawBarGraph(int_HR1, int_RR1, int_Xpt, str_time);

            // 睡眠工程 グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap(chartBarGraph1.Width, chartBarGraph1.Height);
            chartBarGraph1.DrawToBitmap(bitmap1, new System.Drawing.Rectangle(0, 0, chartBarGraph1.Width, chartBarGraph1.Height));
            using (Stream st = new MemoryStream())
            {
                bitmap1.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image1.Source = bitmapimage;
                st.Close();
            }
            bitmap1.Dispose();
        }

        /// <summary>
        /// Runs after chartBarGraph1 paints. It draws a green outline on the chart, shifted 33
        /// pixels per hour window, and then moves the matching outline on the sleep band.
        /// </summary>
        private void chart_PostPaint(object sender, System.Windows.Forms.DataVisualization.Charting.ChartPaintEventArgs e)
        {
            System.Drawing.Pen greenPen = new System.Drawing.Pen(System.Drawing.Color.Green, 5);
            System.Drawing.Graphics graphics = e.ChartGraphics.Graphics;
            // timeIndex 0 puts the left edge at 179, and timeIndex 3 puts it at 179 + 99 = 278;
            // the top, the width and the height are fixed.
            int x = 179 + timeIndex * 33;
            // DrawRectangle takes x, y, width and height, so this outline is 36 by 166 pixels with
            // its top at 42.
            graphics.DrawRectangle(greenPen, x, 42, 36, 166);
            greenPen.Dispose();

            // Without details the page has no sleep band to mark.
            if (cvSleepGph != null)
                sleep_graph_view();
        }

        /// <summary>
        /// Copies chartBarGraph1 into image1 once its host has loaded, using the same
        /// bitmap-to-BitmapImage steps as the button handlers.
        /// </summary>
        private void WindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            // 睡眠工程 グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap(chartBarGraph1.Width, chartBarGraph1.Height);
            chartBarGraph1.DrawToBitmap(bitmap1, new System.Drawing.Rectangle(0, 0, chartBarGraph1.Width, chartBarGraph1.Height));
            using (Stream st = new MemoryStream())
            {
                bitmap1.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image1.Source = bitmapimage;
                st.Close();
            }
            bitmap1.Dispose();
        }

        /// <summary>
        /// Copies chartBarGraph2 into image2 the same way.
        /// </summary>
        private void WindowsFormsHost_Loaded_1(object sender, RoutedEventArgs e)
        {
            // 行動パターン グラフを画像ファイルに変換してウインドウ表示
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(chartBarGraph2.Width, chartBarGraph2.Height);
            chartBarGraph2.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, chartBarGraph2.Width, chartBarGraph2.Height));
            using (Stream st = new MemoryStream())
            {
                image.Save(st, ImageFormat.Bmp);
                st.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = st;
                bitmapimage.EndInit();
                image2.Source = bitmapimage;
                st.Close();
            }
            image.Dispose();

        }
        /// <summary>
        /// Keeps one green outline on the sleep band over the current hour window, replacing any
        /// previous one.
        /// </summary>
        private void sleep_graph_view()
        {
            // 720 / 24 = 30 pixels per hour window.
            int OneHour = (int)cvSleepGph.Width / 24;
            Rectangle rct = new Rectangle();
            SolidColorBrush greenBrush = new SolidColorBrush(Colors.Green);
            rct.Stroke = greenBrush;
            // The outline is 3 pixels wider than an hour and starts 3 pixels earlier: timeIndex 4
            // gives left 117 and width 33, covering columns 120 to 149 with a margin on the left.
            rct.Width = OneHour + 3;
            rct.Height = cvSleepGph.Height;
            // The next call uses this name to find this outline and remove it.
            rct.Name = "rect";
            // At timeIndex 0 the left edge is -3, just left of the band.
            Canvas.SetLeft(rct, timeIndex * OneHour - 3);
            Canvas.SetTop(rct, 0);
            rct.StrokeThickness = 5;

            // rct is not in the canvas yet, so this search finds only the outline added by the
            // previous call, or nothing on the first call.
            Rectangle rect = (Rectangle)LogicalTreeHelper.FindLogicalNode(cvSleepGph, "rect");   // 四角の検出
            cvSleepGph.Children.Remove(rect);

            // Added last, so it draws over the band lines.
            cvSleepGph.Children.Add(rct);
        }
    }
}
