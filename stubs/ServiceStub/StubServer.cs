// Stand-in for the sleep-monitor server and the camera cloud API (see Program.cs): an HttpListener
// that routes json.php to SleepMonitor, /camera/ to CameraApi and /blob/ to the recording files.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    /// <summary>One HTTP answer.</summary>
    public class Reply
    {
        public int Status;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];

        public static Reply Json(int status, JToken body)
        {
            // One line, as the sleep-monitor client keeps only the last line of the body.
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };
        }

        public static Reply Error(int status, string message)
        {
            return Json(status, new JObject { ["error"] = message });
        }
    }

    public class StubServer
    {
        private const string SLEEP_PATH = "/sleep_monitor/home_monitor/json.php";
        private const string CAMERA_PATH = "/camera/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly SleepMonitor _sleepMonitor;
        private readonly CameraApi _cameraApi;

        /// <param name="prefix">HttpListener prefix such as http://127.0.0.1:8080/</param>
        /// <param name="dataPath">JSON data file; recording files are looked up beside it</param>
        public StubServer(string prefix, string dataPath)
        {
            _listener.Prefixes.Add(prefix);
            JObject data = JObject.Parse(File.ReadAllText(dataPath, Encoding.UTF8));
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(dataPath));
            _sleepMonitor = new SleepMonitor((JObject)data["sleep_monitor"]);
            _cameraApi = new CameraApi((JObject)data["camera"], baseDir, DateTime.UtcNow);
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(listen);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Sets a camera's contract status, which is unpaid otherwise; only tests call this.</summary>
        public void SetContractStatus(string deviceId, string status)
        {
            _cameraApi.SetContractStatus(deviceId, status);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => answer(context));
            }
        }

        private void answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = route(context.Request);
            }
            catch (Exception e)
            {
                reply = Reply.Error(400, e.Message);
            }
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private Reply route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            string authority = request.Url.GetLeftPart(UriPartial.Authority);
            NameValueCollection query = request.QueryString;

            if (path == SLEEP_PATH)
            {
                return _sleepMonitor.Handle(query, authority + CAMERA_PATH);
            }
            if (path.StartsWith(CAMERA_PATH))
            {
                string body = String.Empty;
                if (request.HasEntityBody)
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                return _cameraApi.Handle(request.HttpMethod, path.Substring(CAMERA_PATH.Length), query,
                                         body, request.Headers["Authorization"], authority);
            }
            if (path.StartsWith(CameraApi.BLOB_PATH))
            {
                return _cameraApi.Download(path, request.Url.Query.TrimStart('?'));
            }
            return Reply.Error(404, "not found");
        }
    }
}
