// Stand-in for the two servers the programs talk to and that can't be had here: the sleep-monitor
// server (json.php) that CS1000View polls, and the camera cloud API that EQCViewer's EQCAccess calls.
// Usage: ServiceStub.exe [prefix] [data.json]   (default http://127.0.0.1:8080/ and data.json beside the exe)
using System;
using System.IO;
using System.Threading;

namespace ServiceStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");

            StubServer server = new StubServer(prefix, dataPath);
            server.Start();
            Console.WriteLine("ServiceStub listening on " + prefix + " with " + dataPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
