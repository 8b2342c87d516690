/*
 * Carries a device's OSD and privacy-mask settings in both directions. api_settingGet fills the
 * values but leaves the flags alone. api_settingSet sends each value group only when its matching
 * _set flag is true, so a caller marks what it changed. By default the OSD is off, there are no
 * rectangles, and the color has all channels at zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EQCViewer
{
    public class DeviceSetting
    {
        public DeviceSetting()
        {
            this.osd_timestamp_display = false;
            this.osd_timestamp_position = String.Empty;
            this.privacy_mask = new List<Rect>();
            this.privacy_mask_color = new System.Windows.Media.Color();
            this.osd_timestamp_display_set = false;
            this.osd_timestamp_position_set = false;
            this.privacy_mask_set = false;
            this.privacy_mask_color_set = false;
        }
        public Boolean osd_timestamp_display { set; get; }
        public String osd_timestamp_position { set; get; }

        public List<Rect> privacy_mask { set; get; }
        public System.Windows.Media.Color privacy_mask_color { set; get; }

        public Boolean osd_timestamp_display_set { set; get; }
        public Boolean osd_timestamp_position_set { set; get; }
        public Boolean privacy_mask_set { set; get; }
        public Boolean privacy_mask_color_set { set; get; }
    }
}
