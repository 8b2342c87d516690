using System;
using System.Collections.Generic;

namespace EQCViewer
{
    /// <summary>
    /// Recordings returned by api_vodGet, with the storage they are read from. filelist is never null.
    /// </summary>
    public class VodFileList
    {
        public VodFileList()
        {
            this.filelist = new List<VodFileData>();
            this.offset = 0;
            this.duration = 0;
            this.path = String.Empty;
            this.signature = String.Empty;
            this.container = String.Empty;
        }

        public List<VodFileData> filelist { set; get; }
        public long offset { set; get; }
        public long duration { set; get; }
        public String path { set; get; }
        public String signature { set; get; }
        public String container { set; get; }
    }
}
