/*
 * Holds the same string properties as Report plus a DATE string. The two classes are separate, so
 * a property change made in one must also be made in the other.
 */
namespace AiSleepView
{
    class Reports
    {
        public string DATE { get; set; }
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
