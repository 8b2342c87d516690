/*
 * Draws a combined heart-rate and respiration column chart onto a WinForms Chart control that the
 * caller passes in. The constructor stores the chart, and the Xmax and Xstart properties set the
 * X-axis range and the width of the first label. drawBarGraph then clears the chart and rebuilds
 * its area, axes, labels, both series, title and legend from the arrays it is given. Xmax and
 * Xstart are only read inside drawBarGraph, so set them before calling it.
 */
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace AiSleepView
{
    public class BarGraph
    {
        /// <summary>
        /// Every call to drawBarGraph clears and refills this chart.
        /// </summary>
        private Chart chart_area;
        private int xmax;
        private int xstart;

        public int Xmax
        {
            get { return xmax; }
            set { xmax = value; }
        }
        public int Xstart
        {
            get { return xstart; }
            set { xstart = value; }
        }

        public BarGraph(Chart chart)
        {
            chart_area = chart;
        }

        /// <summary>
        /// Each element of hr_data and rr_data becomes one column. labelX and label are parallel
        /// arrays of axis labels, and label needs at least one entry and at least as many entries
        /// as labelX.
        /// </summary>
        public void drawBarGraph(int[] hr_data, int[] rr_data, int[] labelX, string[] label)
        {
            // Clearing all four collections first stops repeated calls from stacking extra areas,
            // series, titles or legends.
            chart_area.ChartAreas.Clear();
            chart_area.Series.Clear();
            chart_area.Titles.Clear();
            chart_area.Legends.Clear();

            var titleFont = new Font("Meiryo UI", 14, FontStyle.Regular, GraphicsUnit.Pixel);//グラフタイトル
            var labelFont = new Font("Meiryo UI", 12, FontStyle.Regular, GraphicsUnit.Pixel);//軸ラベル

            var chartArea1 = new ChartArea
            {
                BackColor = Color.LightGray,
                BackGradientStyle = GradientStyle.TopBottom,
            };
            chartArea1.AxisX.Title = "";
            chartArea1.AxisY.Title = "心拍数";
            // Stacked orientation writes each axis title with one character above the next.
            chartArea1.AxisY.TextOrientation = TextOrientation.Stacked;
            chartArea1.AxisY2.TextOrientation = TextOrientation.Stacked;

            // 軸のフォント
            chartArea1.AxisX.TitleFont = titleFont;
            chartArea1.AxisY.TitleFont = labelFont;

            // 軸の範囲
            chartArea1.AxisX.Minimum = 0;
            chartArea1.AxisX.Maximum = xmax;
            chartArea1.AxisY.Minimum = 0;
            // The left-axis range is fixed, so it does not adjust to the data.
            chartArea1.AxisY.Maximum = 120;

            // 軸ラベル間隔
            chartArea1.AxisX.Interval = 1;
            chartArea1.AxisY.Interval = 20;
            
            // グリッド線
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisY.MajorGrid.LineColor = Color.Gray;
            chartArea1.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;

            // 3D表示するかどうか
            chartArea1.Area3DStyle.Enable3D = false;
            // ラベルが表示しきれない場合の処理
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.IsMarginVisible = true;

            // 右側の軸の設定
            chartArea1.AxisY2.TitleFont = labelFont;
            chartArea1.AxisY2.Minimum = 0;
            // Respiration has its own fixed 0–60 scale on the right axis, half the heart-rate
            // span, so both series share the plot height.
            chartArea1.AxisY2.Maximum = 60;
            chartArea1.AxisY2.Interval = 10;
            chartArea1.AxisY2.Title = "呼吸数";
            // The first label runs from 0 to Xstart. The loop starts at index 1, so labelX[0] is
            // never read, and labelX[i] gives the start position of each later label.
            chartArea1.AxisX.CustomLabels.Add(0, xstart, label[0]);
            for (int i = 1; i < labelX.Length; i++)
                chartArea1.AxisX.CustomLabels.Add(labelX[i], 1, label[i]);

            chart_area.ChartAreas.Add(chartArea1);

            var series1 = new Series
            {
                Name = "心拍数",
                ChartType = SeriesChartType.Column,
                Color = ColorTranslator.FromHtml("#FF6600"),//心拍数カラー：#FF6600
                Font = titleFont
            };
            for (int i = 0; i < hr_data.Length; i++)
            {
                // Each point gets only a Y value.
                series1.Points.Add(new double[] { hr_data[i] });
            }

            chart_area.Series.Add(series1);

            var series2 = new Series
            {
                Name = "呼吸数",
                ChartType = SeriesChartType.Column,
                Color = Color.Blue,
                Font = titleFont
            };
            // Binding this series to the secondary axis plots respiration against the right-hand
            // 0–60 scale.
            series2.YAxisType = AxisType.Secondary;

            for (int i = 0; i < rr_data.Length; i++)
            {
                series2.Points.Add(new double[] { rr_data[i] });
            }
            chart_area.Series.Add(series2);

            //グラフタイトルの設定を行う
            var title = new Title("心拍数・呼吸数")
            {
                Font = titleFont
            };
            chart_area.Titles.Add(title);

            //凡例を表示する
            var legend = new Legend();            
            // The default legend lists both series by their Name values.
            chart_area.Legends.Add(legend);

        }


    }
}
