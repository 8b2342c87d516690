/*
 * Streaming server details: api_liveUrl fills liveServer and liveAppname, and api_vodUrl fills
 * vodAppname. No EQCAccess method sets vodServer.
 */
using System;

namespace EQCViewer
{
    public class ServerInfo
    {
        public ServerInfo()
        {
            this.liveServer = String.Empty;
            this.liveAppname = String.Empty;
            this.vodServer = String.Empty;
            this.vodAppname = String.Empty;
        }

        public ServerInfo (String liveServer, String liveAppname,String vodServer, String vodAppname)
        {
            this.liveServer = liveServer;
            this.liveAppname = liveAppname;
            this.vodServer = vodServer;
            this.vodAppname = vodAppname;
        }

        public String liveServer { set; get; }
        public String liveAppname { set; get; }
        public String vodServer { set; get; }
        public String vodAppname { set; get; }
    }
}
