/*
 * One stored recording from api_fileList or api_vodGet: server and filename locate it, and
 * timestamp and duration come from the server reply. Neither method adds an entry with a duration
 * of 0 or less, and both leave offset at 0.
 */
using System;

namespace EQCViewer
{
    public class VodFileData
    {
        public VodFileData()
        {
            this.filename = String.Empty;
            this.timestamp = 0;
            this.duration = 0;
            this.server = String.Empty;
            this.offset = 0;
        }

        public VodFileData(String server, String filename, long timestamp, long duration, long offset)
        {
            this.filename = filename;
            this.timestamp = timestamp;
            this.duration = duration;
            this.server = server;
            this.offset = offset;
        }

        public String server { set; get; }
        public String filename { set; get; }
        public long timestamp { set; get; }
        public  long duration { set; get; }
        public long offset { set; get; }
    }
}
