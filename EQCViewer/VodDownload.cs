/*
 * Result of api_downloadAvailable. When available is false, signature and path are empty;
 * otherwise they hold what the server returned for the prepared download.
 */
using System;

namespace EQCViewer
{
    public class VodDownload
    {
        public VodDownload()
        {
            this.available = false;
            this.signature = String.Empty;
            this.path = String.Empty;
        }

        public VodDownload(Boolean available, String signature, String path)
        {
            this.available = available;
            this.signature = signature;
            this.path = path;
        }

        public Boolean available { set; get; }
        public String signature { set; get; }
        public String path { set; get; }
    }
}
