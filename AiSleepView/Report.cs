/*
 * Holds one report's values as strings: SLEEP_TIME, OUT_BED, DATA, SLEEP_QUALITY, BREATHE_EVENT,
 * FLUCTUATION, HR and RR.
 */
namespace AiSleepView
{
    class Report
    {
        public string SLEEP_TIME { get; set; }
        public string OUT_BED { get; set; }
        public string DATA { get; set; }
        public string SLEEP_QUALITY { get; set; }
        public string BREATHE_EVENT { get; set; }
        public string FLUCTUATION { get; set; }
        public string HR { get; set; }
        public string RR { get; set; }
    }
}
