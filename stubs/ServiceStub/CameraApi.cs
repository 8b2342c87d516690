// Stand-in for the camera cloud API that EQCAccess calls (see Program.cs). State: the accounts,
// the cameras with their plan, stream and setting values, their events and recordings (times kept
// as minutes before the stand-in started), and the tokens and download requests it handed out.
// The contract is billing: it answers unpaid ("expired") unless a test's own call sets it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public class CameraApi
    {
        /// <summary>Recording files are served under this path: {path}/{container}/{deviceid}{blob}.</summary>
        public const string BLOB_PATH = "/blob";

        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly JArray _accounts;
        private readonly JArray _devices;
        private readonly JObject _storage;
        private readonly string _recordingDir;
        private readonly List<JObject> _events = new List<JObject>();
        private readonly List<JObject> _recordings = new List<JObject>();
        private readonly Dictionary<string, string> _accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _downloads = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> _contractStatus = new Dictionary<string, string>();

        public CameraApi(JObject data, string baseDir, DateTime startedUtc)
        {
            _accounts = (JArray)data["accounts"];
            _devices = (JArray)data["devices"];
            _storage = (JObject)data["storage"];
            _recordingDir = Path.Combine(baseDir, (string)_storage["recording_dir"]);

            long now = (long)(startedUtc - _epoch).TotalSeconds * 1000;
            foreach (JObject ev in data["events"])
            {
                JObject item = new JObject();
                item["deviceid"] = ev["deviceid"];
                item["type"] = ev["type"];
                item["timestamp"] = now - (long)ev["minutes_ago"] * 60000;
                _events.Add(item);
            }
            foreach (JObject rec in data["recordings"])
            {
                long timestamp = now - (long)rec["minutes_ago"] * 60000;
                JObject item = new JObject();
                item["deviceid"] = rec["deviceid"];
                // The viewer drops the first 10 characters ("/yyyyMMdd/") to name its local file.
                item["blob"] = "/" + _epoch.AddMilliseconds(timestamp).ToString("yyyyMMdd") + "/" + (string)rec["file"];
                item["timestamp"] = timestamp;
                item["duration"] = (long)rec["seconds"] * 1000;
                item["server"] = rec["server"];
                _recordings.Add(item);
            }
        }

        /// <summary>Sets a camera's contract status; only tests call this.</summary>
        public void SetContractStatus(string deviceId, string status)
        {
            lock (this)
            {
                _contractStatus[deviceId] = status;
            }
        }

        public Reply Handle(string method, string api, NameValueCollection query, string body, string authorization, string authority)
        {
            JObject payload = String.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            lock (this)
            {
                if (method == "POST" && api == "login")
                {
                    bool known = _accounts.Any(a => (string)a["username"] == (string)payload["username"]
                                                 && (string)a["password"] == (string)payload["password"]);
                    return known ? issueTokens((string)payload["username"]) : Reply.Error(401, "invalid credentials");
                }
                if (method == "POST" && api == "token")
                {
                    string refreshToken = (string)payload["refresh_token"];
                    string owner;
                    if (refreshToken == null || !_refreshTokens.TryGetValue(refreshToken, out owner))
                    {
                        return Reply.Error(401, "invalid refresh token");
                    }
                    _refreshTokens.Remove(refreshToken);
                    foreach (string old in _accessTokens.Where(t => t.Value == owner).Select(t => t.Key).ToList())
                    {
                        _accessTokens.Remove(old);
                    }
                    return issueTokens(owner);
                }

                string accessToken = (authorization ?? String.Empty).Replace("Bearer ", String.Empty).Trim();
                if (!_accessTokens.ContainsKey(accessToken))
                {
                    return Reply.Error(401, "invalid token");
                }

                if (method == "GET" && api == "user/devicelist")
                {
                    JArray list = new JArray(_devices.Where(d => (string)d["serial"] == query["serial"]).Select(d => new JObject
                    {
                        ["deviceid"] = d["deviceid"],
                        ["status"] = d["status"],
                        ["contract"] = new JObject
                        {
                            ["status"] = _contractStatus.ContainsKey((string)d["deviceid"]) ? _contractStatus[(string)d["deviceid"]] : "expired",
                            ["plan"] = d["plan"]
                        }
                    }));
                    return Reply.Json(200, new JObject { ["total"] = list.Count, ["list"] = list });
                }
                if (method == "GET" && api == "stream/voddownload/available")
                {
                    JObject request;
                    if (query["hash"] == null || !_downloads.TryGetValue(query["hash"], out request))
                    {
                        return Reply.Error(404, "unknown hash");
                    }
                    return Reply.Json(200, new JObject
                    {
                        ["available"] = true,
                        ["signature"] = _storage["signature"],
                        ["path"] = authority + BLOB_PATH
                    });
                }

                // 以降はカメラ単位の呼び出し
                string deviceId = method == "POST" && api == "sleep/notify/event" ? (string)payload["deviceid"] : query["deviceid"];
                JObject device = (JObject)_devices.FirstOrDefault(d => (string)d["deviceid"] == deviceId);
                if (device == null)
                {
                    return Reply.Error(404, "unknown device");
                }
                return handleDevice(method, api, query, payload, authority, device);
            }
        }

        private Reply handleDevice(string method, string api, NameValueCollection query, JObject payload, string authority, JObject device)
        {
            string deviceId = (string)device["deviceid"];
            switch (method + " " + api)
            {
                case "GET stream/liveurl":
                    return Reply.Json(200, new JObject { ["liveurl"] = device["liveurl"] });
                case "GET stream/vodurl":
                    return Reply.Json(200, new JObject { ["vodurl"] = device["vodurl"] });
                case "GET sas/available":
                    return Reply.Json(200, device["sas"]);
                case "GET device/setting/get":
                    return Reply.Json(200, device["setting"]);
                case "POST device/setting/set":
                    ((JObject)device["setting"]).Merge(payload, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    return Reply.Json(200, new JObject());
                case "GET device/eventlist":
                    {
                        long since = long.Parse(query["since"]);
                        long until = long.Parse(query["until"]);
                        JArray list = new JArray(_events.Where(e => (string)e["deviceid"] == deviceId
                                                                   && (long)e["timestamp"] >= since && (long)e["timestamp"] < until)
                                                        .Select(e => new JObject { ["type"] = e["type"], ["timestamp"] = e["timestamp"] }));
                        return Reply.Json(200, new JObject { ["total"] = list.Count, ["list"] = list });
                    }
                case "POST sleep/notify/event":
                    foreach (JObject ev in payload["events"])
                    {
                        _events.Add(new JObject { ["deviceid"] = deviceId, ["type"] = ev["type"], ["timestamp"] = ev["timestamp"] });
                    }
                    return Reply.Json(200, new JObject());
                case "GET device/filelist":
                    {
                        JArray list = new JArray(recordingsIn(deviceId, long.Parse(query["since"]), long.Parse(query["until"]))
                            .Select(r => new JObject
                            {
                                ["server"] = r["server"],
                                ["filename"] = r["blob"],
                                ["timestamp"] = r["timestamp"],
                                ["duration"] = r["duration"]
                            }));
                        return Reply.Json(200, new JObject { ["total"] = list.Count, ["list"] = list });
                    }
                case "GET sleep/vod/get":
                    return vodGet(deviceId, long.Parse(query["since"]), long.Parse(query["duration"]), authority);
                case "GET stream/voddownload/ready":
                    {
                        string key = deviceId + "|" + query["since"] + "|" + query["until"] + "|" + query["duration"];
                        string hash;
                        using (SHA1 sha1 = SHA1.Create())
                        {
                            hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", String.Empty).ToLowerInvariant();
                        }
                        _downloads[hash] = new JObject { ["deviceid"] = deviceId, ["since"] = query["since"], ["until"] = query["until"] };
                        return Reply.Json(200, new JObject { ["hash"] = hash });
                    }
            }
            return Reply.Error(404, "unknown call");
        }

        /// <summary>
        /// The recordings that overlap [since, until), in the order they are stored. A zero-length
        /// recording counts when it starts inside the range.
        /// </summary>
        private List<JObject> recordingsIn(string deviceId, long since, long until)
        {
            return _recordings.Where(r => (string)r["deviceid"] == deviceId
                                          && (long)r["timestamp"] < until
                                          && (long)r["timestamp"] + Math.Max((long)r["duration"], 1) > since).ToList();
        }

        /// <summary>
        /// offset is where the requested range starts inside the first playable recording, duration
        /// how much of the range the recordings cover from there.
        /// </summary>
        private Reply vodGet(string deviceId, long since, long duration, string authority)
        {
            List<JObject> found = recordingsIn(deviceId, since, since + duration);
            if (found.Count == 0)
            {
                return Reply.Error(404, "no recording");
            }
            List<JObject> playable = found.Where(r => (long)r["duration"] > 0).OrderBy(r => (long)r["timestamp"]).ToList();
            if (playable.Count == 0)
            {
                playable = found.OrderBy(r => (long)r["timestamp"]).ToList();
            }
            JObject first = playable.First();
            JObject last = playable.Last();
            long start = Math.Max(since, (long)first["timestamp"]);
            long end = Math.Min(since + duration, (long)last["timestamp"] + (long)last["duration"]);

            JObject storage = new JObject();
            storage["vodlist"] = new JArray(found.Select(r => new JObject
            {
                ["blob"] = r["blob"],
                ["timestamp"] = r["timestamp"],
                ["duration"] = r["duration"],
                ["server"] = r["server"]
            }));
            storage["path"] = authority + BLOB_PATH;
            storage["container"] = _storage["container"];
            storage["signature"] = _storage["signature"];

            JObject result = new JObject();
            result["offset"] = start - (long)first["timestamp"];
            result["duration"] = Math.Max(end - start, 0);
            result["vodstorage"] = storage;
            return Reply.Json(200, result);
        }

        /// <summary>
        /// GET {path}/{container}/{deviceid}{blob}?{signature}: the recording file, read from the
        /// recording folder beside the data file.
        /// </summary>
        public Reply Download(string path, string signature)
        {
            lock (this)
            {
                JObject rec = _recordings.FirstOrDefault(r => BLOB_PATH + "/" + (string)_storage["container"] + "/"
                                                             + (string)r["deviceid"] + (string)r["blob"] == path);
                if (rec == null || signature != (string)_storage["signature"])
                {
                    return Reply.Error(404, "not found");
                }
                string file = Path.Combine(_recordingDir, Path.GetFileName((string)rec["blob"]));
                if (!File.Exists(file))
                {
                    return Reply.Error(404, "not found");
                }
                return new Reply { Status = 200, ContentType = "video/mp4", Body = File.ReadAllBytes(file) };
            }
        }

        private Reply issueTokens(string username)
        {
            string accessToken = Guid.NewGuid().ToString("N");
            string refreshToken = Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = username;
            _refreshTokens[refreshToken] = username;
            return Reply.Json(200, new JObject { ["access_token"] = accessToken, ["refresh_token"] = refreshToken });
        }
    }
}
