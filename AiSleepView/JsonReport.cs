/*
 * These are two response wrappers with the same code and comment fields; JsonReport holds an array
 * of Report, and JsonReports holds an array of Reports.
 */
namespace AiSleepView
{
    /// <summary>レポート情報JSONクラス</summary>
    internal class JsonReport
    {
        public string code { get; set; } = null;
        public string comment { get; set; } = null;
        public Report[] data { get; set; }
           
    }

    /// <summary>レポート情報クラス</summary>
    internal class JsonReports
    {
        public string code { get; set; } = null;
        public string comment { get; set; } = null;
        public Reports[] data { get; set; } = null;
    }
}
