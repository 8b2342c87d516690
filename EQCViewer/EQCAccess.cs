/*
 * Wraps the server's JSON web API. Each api_ method builds a query string or JSON body, sends it
 * through execEQCApiMethod with a bearer access token, and copies the fields it needs from the
 * parsed reply into the caller's object. api_login and then api_token fill a Token whose access
 * token the other calls take as their first argument. Device calls need the device id that
 * api_deviceList finds for a serial. Times are sent as Unix milliseconds truncated to whole
 * seconds, and plan names and event types are mapped through two tables built in the constructor.
 * Methods return false when the request fails, except that api_vodGet treats a 404 as an empty
 * result.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using NLog;
using System.IO;
using System.IO.Compression;
using EQCViewer.Common;

namespace EQCViewer
{
    public class EQCAccess
    {
        /// <summary>
        /// Start of Unix time in UTC. Each timestamp below is the UTC time minus this value,
        /// truncated to whole seconds and multiplied by 1000, so 12:00:00.750 UTC on the epoch day
        /// is sent as 43200000.
        /// </summary>
        private static readonly DateTime _dtUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Evaluates to 180000 and is sent as the duration parameter of api_downloadReady.
        /// </summary>
        private const int DOWNLOAD_DURATION = 3 * 60 * 1000;
        /// <summary>
        /// Milliseconds given to WebRequest.Timeout for every call.
        /// </summary>
        private const int TIMEOUT_EQC_API = 10 * 1000;
        /// <summary>
        /// This field is static, so the constructor's assignment replaces the logger for every
        /// instance.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Method names such as "login" are appended straight to this value, so any separator
        /// between the base and the method name has to be part of it.
        /// </summary>
        private String _eqc_api_url = String.Empty;
        private readonly String HTTP_POST = "POST";
        private readonly String HTTP_GET = "GET";
        /// <summary>
        /// Parallel to OSD_POSITION_JSON: the same index gives the on-screen label and its wire
        /// value.
        /// </summary>
        private readonly String[] OSD_POSITION_DISPLAY = { "左上", "右上", "左下", "右下" };
        private readonly String[] OSD_POSITION_JSON = { "top_left", "top_right", "bottom_left", "bottom_right" };
        /// <summary>
        /// Maps a contract plan name from the device list to a Plan. api_deviceList hands out the
        /// stored instance itself, so every device with the same plan shares one object.
        /// </summary>
        private System.Collections.Hashtable _planTable;
        /// <summary>
        /// Maps event types from the event list to display names; api_eventList drops any type that
        /// is not a key here.
        /// </summary>
        private System.Collections.Hashtable _notificationTable;

        /// <summary>
        /// Both tables are filled here, so resource strings are read once per instance. "motion"
        /// gets a literal name instead of a resource lookup.
        /// </summary>
        public EQCAccess(String api_path, NLog.Logger logger)
        {
            _logger = logger;
            _eqc_api_url = api_path;
            _notificationTable = new System.Collections.Hashtable();
            _notificationTable["sleep_out_of_bed"] = util.getStringFromResource("string_event_out_of_bed");
            _notificationTable["sleep_hr_over"] = util.getStringFromResource("string_event_hr_over");
            _notificationTable["sleep_hr_under"] = util.getStringFromResource("string_event_hr_under");
            _notificationTable["sleep_rr_over"] = util.getStringFromResource("string_event_rr_over");
            _notificationTable["sleep_rr_under"] = util.getStringFromResource("string_event_rr_under");
            _notificationTable["sleep_system_error"] = util.getStringFromResource("string_event_system_error");
            _notificationTable["motion"] = "動体検知";
            _planTable = new System.Collections.Hashtable();
            // Each key equals the name passed to its Plan. The *_live plans get 0 and true, and
            // the 7days plans get 7 and false.
            _planTable["sleep_standard_7days"] = new Plan("sleep_standard_7days", 7, false);
            _planTable["sleep_standard_event_7days"] = new Plan("sleep_standard_event_7days", 7, false);
            _planTable["sleep_standard_live"] = new Plan("sleep_standard_live", 0, true);
            _planTable["sleep_lite_7days"] = new Plan("sleep_lite_7days", 7, false);
            _planTable["sleep_lite_event_7days"] = new Plan("sleep_lite_event_7days", 7, false);
            _planTable["sleep_lite_live"] = new Plan("sleep_lite_live", 0, true);
            _planTable["sleep_standard_sim_7days"] = new Plan("sleep_standard_sim_7days", 7, false);
            _planTable["sleep_standard_event_sim_7days"] = new Plan("sleep_standard_event_sim_7days", 7, false);
            _planTable["sleep_standard_live_sim"] = new Plan("sleep_standard_live_sim", 0, true);
            _planTable["sleep_lite_sim_7days"] = new Plan("sleep_lite_sim_7days", 7, false);
            _planTable["sleep_lite_event_sim_7days"] = new Plan("sleep_lite_event_sim_7days", 7, false);
            _planTable["sleep_lite_live_sim"] = new Plan("sleep_lite_live_sim", 0, true);
        }

        /// <summary>
        /// Sends one request to the base URL plus method plus queryParameter, which must carry its
        /// own leading "?". It returns true for any response that does not throw. jsonResponse is
        /// parsed only on status 200, so any other success code yields an empty object. Exceptions
        /// other than WebException, such as a JSON parse error on a 200 body, reach the caller.
        /// </summary>
        public bool execEQCApiMethod(string method, string http_method, string accessToken, string queryParameter, JObject jsonRequestPayload, out JObject jsonResponse, out int statusCode)
        {
            bool bRet = false;
            string responseBody = String.Empty;
            jsonResponse = new JObject();
            statusCode = 0;

            string api = _eqc_api_url + method;
            if (!String.IsNullOrEmpty(queryParameter))
                api += queryParameter;
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create(api);
            webRequest.Timeout = TIMEOUT_EQC_API;
            webRequest.Method = http_method;
            webRequest.ContentType = "application/json";
            webRequest.Headers.Add("Gallerex-Agent", "GallerexCloud Viewer for Web");
            webRequest.Headers.Add("Gallerex-Agent-Version", "1.0");
            // api_login passes an empty token, so the header is then just "Bearer " with nothing
            // after it.
            webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
            webRequest.Headers.Add("Cache-Control", "no-cache");

            string postString = String.Empty;
            if(null != jsonRequestPayload)
                postString = Newtonsoft.Json.JsonConvert.SerializeObject(jsonRequestPayload, Newtonsoft.Json.Formatting.None);
            // Zero when there is no payload, so GET requests write no body. The body is written
            // as UTF-8, so the length is its byte count.
            webRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(postString);

            try
            {
                // HttpWebRequest.GetRequestStream throws ProtocolViolationException for GET, so
                // the stream is opened only when there is a payload.
                if (postString.Length > 0)
                {
                    // Disposing the writer flushes and closes the request stream, which has to
                    // happen before GetResponse is called.
                    using (var streamWriter = new System.IO.StreamWriter(webRequest.GetRequestStream()))
                    {
                        streamWriter.Write(postString);
                    }
                }

                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                statusCode = (int)response.StatusCode;

                using (var responseStream = webRequest.GetResponse().GetResponseStream())
                {
                    using (var readStream = new System.IO.StreamReader(responseStream))
                    {
                        responseBody = readStream.ReadToEnd();
                    }
                }

                if (statusCode == 200)
                    jsonResponse = JObject.Parse(responseBody);
                bRet = true;
            }
            catch (System.Net.WebException e)
            {
                _logger.Error("WebAPI Error :" + method + " " + e.Message);
                // A 4xx or 5xx reply arrives here with e.Response set, so statusCode gets the real
                // code, for example 404. With no response, as on a timeout, statusCode stays 0.
                // Either way the method returns false.
                if (null != e.Response)
                {
                    using (var errorResponse = e.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;
                        statusCode = (int)httpResponse.StatusCode;
                        using (var errorStream = errorResponse.GetResponseStream())
                        {
                            using (var reader = new System.IO.StreamReader(errorStream))
                            {
                                String errorMsg = reader.ReadToEnd();
                                _logger.Error("WebAPI Error :" + errorMsg);
                            }
                        }
                    }
                }
            }
            return bRet;
        }
        
        /// <summary>
        /// Posts the user's email and password with no bearer token. On success it overwrites both
        /// tokens in the caller's Token and stamps refreshDate with local time.
        /// </summary>
        public bool api_login(EQCUserInfo userInfo, ref Token token)
        {
            JObject login = new JObject();
            login["username"] = userInfo.userEmail;
            login["password"] = userInfo.userPassword;
            int statusCode = 0;
            JObject loginResult = null;
            if (!execEQCApiMethod("login", this.HTTP_POST, "", "", login, out loginResult, out statusCode))
                return false;
            token.accessToken = (string)loginResult["access_token"];
            token.refreshToken = (string)loginResult["refresh_token"];
            token.refreshDate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new pair, sending the current access token as
        /// bearer as well. Both fields are overwritten from the reply, so the same Token must be
        /// kept to carry the new refresh token into the next call.
        /// </summary>
        public bool api_token(ref Token token)
        {
            JObject refresh = new JObject();
            refresh["grant_type"] = "refresh_token";
            refresh["refresh_token"] = token.refreshToken;
            int statusCode = 0;
            JObject tokenResult = null;
            if (!execEQCApiMethod("token", this.HTTP_POST, token.accessToken, "", refresh, out tokenResult, out statusCode))
                return false;
            token.accessToken = (string)tokenResult["access_token"];
            token.refreshToken = (string)tokenResult["refresh_token"];
            token.refreshDate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Reports one event for a device as a one-element events array with an empty thumbnail.
        /// The time is sent as Unix milliseconds truncated to the second. The reply body is
        /// ignored; only success or failure is returned.
        /// </summary>
        public bool api_notifyEvent(String accessToken, String deviceId, NotificationData notification)
        {
            JObject notify = new JObject();
            notify["deviceid"] = deviceId;
            JArray events = new JArray();
            JObject eventItem = new JObject();
            eventItem["type"] = notification.type;
            eventItem["timestamp"] = ((long)(notification.datetime.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            events.Add(eventItem);
            notify["events"] = events;
            notify["thumbnail"] = "";
            int statusCode = 0;
            JObject notifyResult = null;
            return execEQCApiMethod("sleep/notify/event", this.HTTP_POST, accessToken, "", notify, out notifyResult, out statusCode);
        }
        /// <summary>
        /// Looks a device up by serial and fills deviceId, streaming state, contract status and
        /// plan from the first list entry only. It returns false when the request fails or total is
        /// 0. A plan name missing from _planTable sets plan to null, so callers must check it
        /// before use.
        /// </summary>
        public bool api_deviceList(String accessToken, String serial, ref DeviceInfo deviceInfo)
        {
            String query = "?serial=" + serial;
            int statusCode = 0;
            JObject dvResult = null;
            if (!execEQCApiMethod("user/devicelist", this.HTTP_GET, accessToken, query, null, out dvResult, out statusCode))
                return false;
            if ((int)dvResult["total"] == 0)
                return false;
            deviceInfo.deviceId = (string)dvResult["list"][0]["deviceid"];
            // Any status other than the exact string "streaming" counts as not streaming.
            deviceInfo.isStreaming = ((string)dvResult["list"][0]["status"] == "streaming");
            deviceInfo.contractStatus = ((string)dvResult["list"][0]["contract"]["status"]);
            String planName = (string)dvResult["list"][0]["contract"]["plan"];
            if (_planTable.Contains(planName))
            {
                deviceInfo.plan = (Plan)_planTable[planName];
            }
            else
            {
                deviceInfo.plan = null;
            }
            return true;
        }
        /// <summary>
        /// Fills only the live app name and server; the VOD fields of serverInfo are left
        /// untouched.
        /// </summary>
        public bool api_liveUrl(String accessToken, String deviceId, ref ServerInfo serverInfo)
        {
            String query = "?deviceid=" + deviceId;
            int statusCode = 0;
            JObject liveResult = null;
            if (!execEQCApiMethod("stream/liveurl", this.HTTP_GET, accessToken, query, null, out liveResult, out statusCode))
                return false;
            serverInfo.liveAppname = (string)liveResult["liveurl"]["appname"];
            serverInfo.liveServer = (string)liveResult["liveurl"]["server"];
            return true;
        }

        /// <summary>
        /// Stores the signature and path the server returns for this device into the same
        /// DeviceInfo that api_deviceList fills.
        /// </summary>
        public bool api_sasAvailable(String accessToken, String deviceId, ref DeviceInfo deviceInfo)
        {
            String query = "?deviceid=" + deviceId;
            int statusCode = 0;
            JObject sasResult = null;
            if (!execEQCApiMethod("sas/available", this.HTTP_GET, accessToken, query, null, out sasResult, out statusCode))
                return false;
            deviceInfo.sasSignature = (string)sasResult["signature"];
            deviceInfo.thumbnailPath= (string)sasResult["path"];
            return true;
        }

        /// <summary>
        /// Sets only vodAppname; vodServer is not filled by this call.
        /// </summary>
        public bool api_vodUrl(String accessToken, String deviceId, ref ServerInfo serverInfo)
        {
            String query = "?deviceid=" + deviceId;
            int statusCode = 0;
            JObject vodResult = null;
            if (!execEQCApiMethod("stream/vodurl", this.HTTP_GET, accessToken, query, null, out vodResult, out statusCode))
                return false;
            serverInfo.vodAppname = (String)vodResult["vodurl"]["appname"];
            return true;
        }

        /// <summary>
        /// Reads the device's OSD timestamp, mask color and mask rectangles into setting, without
        /// changing any of its _set flags. It returns false before any request when deviceId is
        /// null or empty. If the reply has no OSD data, display is reset to false and position to
        /// empty.
        /// </summary>
        public bool api_settingGet(String accessToken, String deviceId, ref DeviceSetting setting)
        {
            if (String.IsNullOrEmpty(deviceId))
                return false;
            String query = "?deviceid=" + deviceId;
            int statusCode = 0;
            JObject settingResult = null;
            if (!execEQCApiMethod("device/setting/get", this.HTTP_GET, accessToken, query, null, out settingResult, out statusCode))
                return false;

            if (settingResult.ContainsKey("osd_timestamp"))
            {
                setting.osd_timestamp_display = (Boolean)settingResult["osd_timestamp"]["display"];
                setting.osd_timestamp_position = (String)settingResult["osd_timestamp"]["position"];
            }
            else
            {
                setting.osd_timestamp_display = false;
                setting.osd_timestamp_position = String.Empty;
            }

            // Opaque black is the default. It is kept when the color object is missing or has no
            // "r"; once "r" is present, "g" and "b" are read too.
            setting.privacy_mask_color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            if (settingResult.ContainsKey("privacy_mask_color"))
            {
                JObject maskColor = (JObject)settingResult["privacy_mask_color"];
                if (maskColor.ContainsKey("r"))
                {
                    setting.privacy_mask_color = System.Windows.Media.Color.FromArgb(255, (byte)maskColor["r"], (byte)maskColor["g"], (byte)maskColor["b"]);
                }
            }

            // The list is cleared and refilled only when the key is present; otherwise the
            // rectangles already in setting are kept. Each coordinate goes through an int cast
            // before being stored in the Rect.
            if (settingResult.ContainsKey("privacy_mask"))
            {
                setting.privacy_mask.Clear();
                foreach (JObject rect in settingResult["privacy_mask"])
                {
                    System.Windows.Rect newRect = new System.Windows.Rect();
                    newRect.X = (int)rect["x"];
                    newRect.Y = (int)rect["y"];
                    newRect.Width = (int)rect["width"];
                    newRect.Height = (int)rect["height"];
                    setting.privacy_mask.Add(newRect);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a partial update in which each group enters the body only when its _set flag is
        /// true. With no flags set, the body is "{}". The device id goes in the query string, not
        /// the body.
        /// </summary>
        public bool api_settingSet(String accessToken, String deviceId, DeviceSetting setting)
        {
            if (String.IsNullOrEmpty(deviceId))
                return false;
            JObject settingRequest = new JObject();
            // Position is sent together with display under this one flag;
            // osd_timestamp_position_set is not read here.
            if (setting.osd_timestamp_display_set)
            {
                JObject osd_timestamp = new JObject();
                osd_timestamp["display"] = setting.osd_timestamp_display;
                osd_timestamp["position"] = setting.osd_timestamp_position;
                settingRequest.Add("osd_timestamp", osd_timestamp);
            }
            if (setting.privacy_mask_color_set)
            {
                JObject privacyMaskColor = new JObject();
                // Alpha is not sent, and api_settingGet always reads the color back as opaque.
                privacyMaskColor["r"] = setting.privacy_mask_color.R;
                privacyMaskColor["g"] = setting.privacy_mask_color.G;
                privacyMaskColor["b"] = setting.privacy_mask_color.B;
                settingRequest.Add("privacy_mask_color", privacyMaskColor);
            }

            // When privacy_mask_set is true and the list is empty, an empty array is sent.
            if (setting.privacy_mask_set)
            {
                JArray privacyMaskPosition = new JArray();
                foreach (System.Windows.Rect rect in setting.privacy_mask)
                {
                    JObject newRect = new JObject();
                    newRect["x"] = rect.X;
                    newRect["y"] = rect.Y;
                    newRect["width"] = rect.Width;
                    newRect["height"] = rect.Height;
                    privacyMaskPosition.Add(newRect);
                }
                settingRequest.Add("privacy_mask", privacyMaskPosition);
            }
            String query = "?deviceid=" + deviceId;
            int statusCode = 0;
            JObject setResult = null;
            return execEQCApiMethod("device/setting/set", this.HTTP_POST, accessToken, query, settingRequest, out setResult, out statusCode);
        }

        /// <summary>
        /// Asks the server to prepare a download of the since to until range and returns the hash
        /// that api_downloadAvailable takes. The query also carries DOWNLOAD_DURATION and a fixed
        /// utcoffset of 540.
        /// </summary>
        public bool api_downloadReady(String accessToken, String deviceId, DateTime since, DateTime until, ref String downloadHash)
        {
            long timestampSince = ((long)(since.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            long timestampUntil = ((long)(until.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            String query = "?deviceid=" + deviceId + "&since=" + timestampSince.ToString() + "&until=" + timestampUntil.ToString() + "&duration=" + DOWNLOAD_DURATION + "&utcoffset=540";
            int statusCode = 0;
            JObject dlResult = null;
            if (!execEQCApiMethod("stream/voddownload/ready", this.HTTP_GET, accessToken, query, null, out dlResult, out statusCode))
                return false;
            downloadHash = (string)dlResult["hash"];
            return true;
        }
        /// <summary>
        /// Checks a prepared download by its hash. When available is false, signature and path are
        /// reset to empty, so values from an earlier call do not linger.
        /// </summary>
        public bool api_downloadAvailable(String accessToken, String downloadHash, ref VodDownload downloadData)
        {
            String query = "?hash=" + downloadHash;
            int statusCode = 0;
            JObject dlResult = null;
            if (!execEQCApiMethod("stream/voddownload/available", this.HTTP_GET, accessToken, query, null, out dlResult, out statusCode))
                return false;
            downloadData.available = (Boolean)dlResult["available"];
            if (downloadData.available)
            {
                downloadData.signature = (String)dlResult["signature"];
                downloadData.path = (String)dlResult["path"];
            }
            else
            {
                downloadData.signature = String.Empty;
                downloadData.path = String.Empty;
            }
            return true;
        }

       

        /// <summary>
        /// Replaces the caller's list with the recordings between since and until. It drops entries
        /// with a duration of 0 or less and sorts the rest oldest first; offset is always 0 here.
        /// Clear runs only after the request succeeds, so on failure the list is left unchanged.
        /// </summary>
        public bool api_fileList(String accessToken, String deviceId, DateTime since, DateTime until, ref List<VodFileData> vodFileList)
        {
            long timestampSince = ((long)(since.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            long timestampUntil = ((long)(until.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            String query = "?deviceid=" + deviceId + "&since=" + timestampSince.ToString() + "&until=" + timestampUntil.ToString();
            int statusCode = 0;
            JObject result = null;
            if (!execEQCApiMethod("device/filelist", this.HTTP_GET, accessToken, query, null, out result, out statusCode))
                return false;
            vodFileList.Clear();
            foreach (JObject file in result["list"])
            {
                VodFileData vodData = new VodFileData((string)file["server"], (String)file["filename"], (long)file["timestamp"], (long)file["duration"], 0);
                if(vodData.duration>0)
                    vodFileList.Add(vodData);
            }
            vodFileList.Sort((a, b) => a.timestamp.CompareTo(b.timestamp));
            return true;
        }
        /// <summary>
        /// Replaces the list with events whose type is in _notificationTable, named from that table
        /// and sorted newest first. The millisecond timestamp is kept as is. datetime is built from
        /// timestamp / 1000 and converted to local time, so 1500 ms becomes 1 second by integer
        /// division.
        /// </summary>
        public bool api_eventList(String accessToken, String deviceId, DateTime since, DateTime until, ref List<EventData> eventList)
        {
            long timestampSince = ((long)(since.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            long timestampUntil = ((long)(until.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            String query = "?deviceid=" + deviceId + "&since=" + timestampSince.ToString() + "&until=" + timestampUntil.ToString();
            int statusCode = 0;
            JObject result = null;
            if (!execEQCApiMethod("device/eventlist", this.HTTP_GET, accessToken, query, null, out result, out statusCode))
                return false;
            eventList.Clear();
            foreach (JObject ev in result["list"])
            {
                String type = (String)ev["type"];
                if (_notificationTable.Contains(type))
                {
                    EventData eventData = new EventData();
                    eventData.type = type;
                    eventData.name = (String)_notificationTable[type];
                    eventData.timestamp = (long)ev["timestamp"];
                    eventData.datetime = util.UnixTimeStampToDateTime((long)ev["timestamp"] / 1000).ToLocalTime();
                    eventList.Add(eventData);
                }
            }
            eventList.Sort((a, b) => b.timestamp.CompareTo(a.timestamp));
            return true;
        }
        /// <summary>
        /// Fetches stored recordings starting at since for the given duration (the overload below
        /// passes milliseconds). A 404 is not treated as a failure: execEQCApiMethod returns false
        /// with statusCode 404, the list is emptied, and true is returned. Any other failure
        /// returns false and leaves vodFileList unchanged.
        /// </summary>
        public bool api_vodGet(String accessToken, String deviceId, DateTime since, long duration, ref VodFileList vodFileList)
        {
            long timestampSince = ((long)(since.ToUniversalTime().Subtract(_dtUnixEpoch).TotalSeconds)) * 1000;
            String query = "?deviceid=" + deviceId + "&since=" + timestampSince.ToString() + "&duration=" + duration ;
            int statusCode = 0;
            JObject result = null;
            if (!execEQCApiMethod("sleep/vod/get", this.HTTP_GET, accessToken, query, null, out result, out statusCode))
            {
                if (statusCode != 404)
                    return false;
            }

            // This branch is also reached after execEQCApiMethod returned false, when result is an
            // empty object, so nothing is read from it here.
            if (statusCode == 404)
            {
                vodFileList.filelist.Clear();
                vodFileList.offset = 0;
                vodFileList.duration = 0;
                vodFileList.path = String.Empty;
                vodFileList.signature = String.Empty;
                vodFileList.container = String.Empty;
            }
            else
            {
                vodFileList.filelist.Clear();
                // Entries with a duration of 0 or less are dropped, as in api_fileList; the file
                // name comes from the "blob" field.
                foreach (JObject file in (JArray)result["vodstorage"]["vodlist"])
                {
                    VodFileData vodFile = new VodFileData();
                    vodFile.filename = (string)file["blob"];
                    vodFile.duration = (long)file["duration"];
                    vodFile.timestamp = (long)file["timestamp"];
                    vodFile.server = (string)file["server"];
                    if (vodFile.duration > 0)
                        vodFileList.filelist.Add(vodFile);
                }
                vodFileList.offset = (long)result["offset"];
                vodFileList.duration = (long)result["duration"];
                vodFileList.path = (string)result["vodstorage"]["path"];
                vodFileList.signature = (string)result["vodstorage"]["signature"];
                vodFileList.container = (string)result["vodstorage"]["container"];
                // Sorts the kept entries oldest first.
                vodFileList.filelist.Sort((a, b) => (int)(a.timestamp - b.timestamp));
            }

            return true;
        }
        /// <summary>
        /// Converts the range to milliseconds and delegates to the duration form; a 10-minute range
        /// gives 600000. If until is earlier than since, the negative duration is passed on
        /// unchanged.
        /// </summary>
        public bool api_vodGet(String accessToken, String deviceId, DateTime since, DateTime until, ref VodFileList vodFileList)
        {
            TimeSpan tspan = until - since;
            long duration = (long)tspan.TotalMilliseconds;
            return api_vodGet(accessToken, deviceId, since, duration, ref vodFileList);
        }
    }
}
