using System;

namespace EQCViewer
{
    /// <summary>
    /// One event from api_eventList. timestamp is in epoch milliseconds and datetime is local time.
    /// </summary>
    public class EventData
    {
        public EventData()
        {
            this.type = String.Empty;
            this.name = String.Empty;
            this.timestamp = 0;
            this.datetime = new DateTime();
        }

        public String type { set; get; }
        public String name { set; get; }
        public long timestamp { set; get; }
        public DateTime datetime { set; get; }
    }
}
