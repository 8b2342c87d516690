/*
 * One event to report; api_notifyEvent sends type as given and datetime converted to UTC Unix
 * milliseconds.
 */
using System;

namespace EQCViewer
{
    public class NotificationData
    {
        public NotificationData()
        {
            this.type = String.Empty;
            this.datetime = new DateTime();
        }

        public NotificationData(String type, DateTime datetime)
        {
            this.type = type;
            this.datetime = datetime;
        }

        public String type { set; get; }
        public DateTime datetime { set; get; }
    }
}
