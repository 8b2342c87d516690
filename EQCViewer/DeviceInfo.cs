/*
 * Holds what the API layer learns about one device: api_deviceList fills its id, streaming state,
 * contract status and plan, and api_sasAvailable adds the signature and thumbnail path. The plan
 * starts as a new Plan but can become null.
 */
using System;

namespace EQCViewer
{
    public class DeviceInfo
    {
        public DeviceInfo()
        {
            this.serial = String.Empty;
            this.deviceId = String.Empty;
            this.isStreaming = false;
            this.sasSignature = String.Empty;
            this.thumbnailPath = String.Empty;
            this.plan = new Plan();
            this.contractStatus = String.Empty;
        }

        public String serial { set; get; }
        public String deviceId { set; get; }
        public Boolean isStreaming { set; get; }
        public String sasSignature { set; get; }
        public String thumbnailPath { set; get; }
        public Plan plan { set; get; }
        public String contractStatus { set; get; }
    }
}
