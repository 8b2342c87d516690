/*
 * Plain holder of seven on/off flags, one per event category, all set to true by the constructor.
 * EventSettingWindow copies them into its check boxes and writes them back only when OK is
 * pressed.
 */
using System;

namespace EQCViewer
{
    /// <summary>
    /// Which event types the event list shows. All are shown by default.
    /// </summary>
    public class EventSetting
    {
        public EventSetting()
        {
            this.enableOutofBed = true;
            this.enableHROver = true;
            this.enableHRUnder = true;
            this.enableRROver = true;
            this.enableRRUnder = true;
            this.enableSystemError = true;
            this.enableMotion = true;
        }

        public Boolean enableOutofBed { set; get; }
        public Boolean enableHROver { set; get; }
        public Boolean enableHRUnder { set; get; }
        public Boolean enableRROver { set; get; }
        public Boolean enableRRUnder { set; get; }
        public Boolean enableSystemError { set; get; }
        public Boolean enableMotion { set; get; }
    }
}
