/*
 * Runs EQCAccess against an in-process StubServer on a free loopback port. xUnit builds a new
 * instance for each test, so every test gets its own server and EQCAccess, and Dispose stops that
 * server afterwards. Each test first signs in for a token. It then calls one group of API methods
 * and checks both the parsed results and the false returns for a bad token, an unknown id or a
 * stopped server. The time windows are computed from DateTime.Now when the test runs, so they move
 * with the clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EQCViewer;
using ServiceStub;
using Xunit;

namespace Viewers.Tests
{
    /// <summary>
    /// EQCAccess as CameraWindow calls it, against the camera API stand-in on a free loopback port.
    /// </summary>
    public class EQCAccessTests : IDisposable
    {
        /// <summary>
        /// Device id that the camera lookup test expects serial CAM-0001 to resolve to; the other
        /// tests pass it directly.
        /// </summary>
        private const string DEVICE_ID = "dev-0001";

        private readonly StubServer _server;
        private readonly EQCAccess _access;

        public EQCAccessTests()
        {
            // Binding to port 0 makes the OS pick a free port. The port is read back and the
            // socket released so that the HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string prefix = "http://127.0.0.1:" + port + "/";
            // The data file sits in a data folder beside the test binaries, and StubServer looks
            // up the recording files in that same folder.
            _server = new StubServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "camera.json"));
            _server.Start();
            // The root passed here equals prefix plus the /camera/ path that StubServer routes to
            // its camera handler. The null logger keeps the tests from writing log output.
            _access = new EQCAccess(prefix + "camera/", NLog.LogManager.CreateNullLogger());
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext throw, which ends StubServer's
            // listen thread.
            _server.Stop();
        }

        /// <summary>
        /// Asserts the login succeeded, so a test fails here rather than at a later call made with
        /// an empty token.
        /// </summary>
        private Token signIn()
        {
            Token token = new Token();
            Assert.True(_access.api_login(new EQCUserInfo { userEmail = "viewer@example.com", userPassword = "secret" }, ref token));
            return token;
        }

        [Fact]
        public void Sign_in_gives_a_token_pair_and_a_wrong_password_is_refused()
        {
            Token token = signIn();
            Assert.False(String.IsNullOrEmpty(token.accessToken));
            Assert.False(String.IsNullOrEmpty(token.refreshToken));

            Token refused = new Token();
            Assert.False(_access.api_login(new EQCUserInfo { userEmail = "viewer@example.com", userPassword = "wrong" }, ref refused));
            // A refused login is expected to leave accessToken as the empty string, not null.
            Assert.Equal(String.Empty, refused.accessToken);

            // a password with multibyte characters reaches the server whole
            Token multibyte = new Token();
            // Uses a second account whose password is non-ASCII, so the call succeeds only if the
            // characters are sent without loss.
            Assert.True(_access.api_login(new EQCUserInfo { userEmail = "care@example.com", userPassword = "パスワード" }, ref multibyte));

            // no server: the call fails instead of throwing
            _server.Stop();
            // Runs after Stop, with nothing listening on the port. The call must return false
            // instead of letting the connection error escape. Dispose will call Stop a second
            // time.
            Assert.False(_access.api_login(new EQCUserInfo { userEmail = "viewer@example.com", userPassword = "secret" }, ref refused));
        }

        [Fact]
        public void Token_refresh_replaces_the_pair_and_the_old_access_token_stops_working()
        {
            Token token = signIn();
            string oldAccessToken = token.accessToken;

            // updateAccessTokenWorker sends only the refresh token
            Token refreshed = new Token();
            // Only the refresh token is copied; the new Token starts with no access token.
            refreshed.refreshToken = token.refreshToken;
            Assert.True(_access.api_token(ref refreshed));
            Assert.NotEqual(oldAccessToken, refreshed.accessToken);

            ServerInfo serverInfo = new ServerInfo();
            // After the refresh, the old access token must be refused and the new one accepted.
            Assert.False(_access.api_liveUrl(oldAccessToken, DEVICE_ID, ref serverInfo));
            Assert.True(_access.api_liveUrl(refreshed.accessToken, DEVICE_ID, ref serverInfo));
            // a refresh token is used once
            Assert.False(_access.api_token(ref token));
        }

        [Fact]
        public void Camera_lookup_reads_contract_and_plan_and_fails_for_an_unknown_serial()
        {
            Token token = signIn();
            // Without this call the contract status would be unpaid, so it is set to running
            // before the lookup.
            _server.SetContractStatus(DEVICE_ID, "running");
            DeviceInfo deviceInfo = new DeviceInfo();
            // Looks the camera up by its serial and expects the device id, streaming flag,
            // contract status and plan to be filled in.
            Assert.True(_access.api_deviceList(token.accessToken, "CAM-0001", ref deviceInfo));
            Assert.Equal(DEVICE_ID, deviceInfo.deviceId);
            Assert.True(deviceInfo.isStreaming);
            Assert.Equal("running", deviceInfo.contractStatus);
            Assert.Equal(7, deviceInfo.plan.playDays);
            Assert.False(deviceInfo.plan.isLivePlan);

            DeviceInfo unknownPlan = new DeviceInfo();
            Assert.True(_access.api_deviceList(token.accessToken, "CAM-0002", ref unknownPlan));
            // A serial whose plan is unknown still succeeds, but plan stays null, so callers must
            // check it before reading playDays.
            Assert.Null(unknownPlan.plan);

            DeviceInfo missing = new DeviceInfo();
            Assert.False(_access.api_deviceList(token.accessToken, "CAM-9999", ref missing));
        }

        [Fact]
        public void Event_list_drops_unknown_types_is_newest_first_and_lists_a_notified_event()
        {
            Token token = signIn();
            // The window runs from six hours back to one minute ahead, so events stamped up to the
            // moment of the call fall inside it.
            DateTime since = DateTime.Now.AddHours(-6);
            DateTime until = DateTime.Now.AddMinutes(1);
            List<EventData> events = new List<EventData>();
            Assert.True(_access.api_eventList(token.accessToken, DEVICE_ID, since, until, ref events));
            // Only these two types remain, with the newer one first.
            Assert.Equal(new[] { "motion", "sleep_out_of_bed" }, events.Select(e => e.type));
            Assert.Equal(new[] { "動体検知", "離床" }, events.Select(e => e.name));
            Assert.True(events[0].datetime > events[1].datetime);

            DateTime notified = DateTime.Now.AddMinutes(-10);
            // The notified event is ten minutes old. The test expects it to come first afterwards,
            // so it must be newer than every stored event in the window.
            Assert.True(_access.api_notifyEvent(token.accessToken, DEVICE_ID, new NotificationData("sleep_hr_over", notified)));
            Assert.True(_access.api_eventList(token.accessToken, DEVICE_ID, since, until, ref events));
            Assert.Equal("心拍数上限", events[0].name);
            // Both times are formatted to whole seconds, so any sub-second difference from parsing
            // is ignored.
            Assert.Equal(notified.ToString("yyyy/MM/dd HH:mm:ss"), events[0].datetime.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        [Fact]
        public void Live_url_gives_the_live_server_and_app()
        {
            Token token = signIn();
            ServerInfo serverInfo = new ServerInfo();
            Assert.True(_access.api_liveUrl(token.accessToken, DEVICE_ID, ref serverInfo));
            Assert.Equal("live01", serverInfo.liveServer);
            Assert.Equal("live", serverInfo.liveAppname);
        }

        [Fact]
        public void Vod_lists_playable_segments_oldest_first_and_an_empty_range_clears_the_list()
        {
            Token token = signIn();
            ServerInfo serverInfo = new ServerInfo();
            Assert.True(_access.api_vodUrl(token.accessToken, DEVICE_ID, ref serverInfo));
            Assert.Equal("vod", serverInfo.vodAppname);
            Assert.False(_access.api_vodUrl("expired", DEVICE_ID, ref serverInfo));

            // listviewEvent_PreviewMouseLeftButtonUp: one minute before to two minutes after the event
            DateTime eventTime = DateTime.Now.AddMinutes(-90);
            VodFileList vodFileList = new VodFileList();
            Assert.True(_access.api_vodGet(token.accessToken, DEVICE_ID, eventTime.AddMinutes(-1), eventTime.AddMinutes(2), ref vodFileList));
            // Substring(10) drops the first 10 characters of each file name, so only the trailing
            // names are compared.
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, vodFileList.filelist.Select(f => f.filename.Substring(10)));
            Assert.True(vodFileList.filelist[0].timestamp < vodFileList.filelist[1].timestamp);
            Assert.Equal("vod01", vodFileList.filelist[0].server);
            // Ranges are used instead of exact values because the event time comes from the clock.
            // The two files are 60000 ms each (see the file list test), so 120000 ms is the
            // longest the duration can be.
            Assert.InRange(vodFileList.offset, 0, 5000);
            Assert.InRange(vodFileList.duration, 115000, 120000);
            Assert.Equal("vod", vodFileList.container);
            Assert.Equal("sig-rec", vodFileList.signature);

            // This overload takes a start time and a length in milliseconds: 180000 ms starting
            // ten hours ago, where nothing is recorded. vodFileList is reused from the call above,
            // so the call must clear filelist and set path to the empty string itself.
            Assert.True(_access.api_vodGet(token.accessToken, DEVICE_ID, DateTime.Now.AddHours(-10), 180000L, ref vodFileList));
            Assert.Empty(vodFileList.filelist);
            Assert.Equal(String.Empty, vodFileList.path);
        }

        [Fact]
        public void Download_ready_gives_a_hash_that_becomes_available()
        {
            Token token = signIn();
            string hash = String.Empty;
            // The window from 91 to 88 minutes ago covers the recording around 90 minutes ago. The
            // returned hash is then checked for availability.
            Assert.True(_access.api_downloadReady(token.accessToken, DEVICE_ID, DateTime.Now.AddMinutes(-91), DateTime.Now.AddMinutes(-88), ref hash));
            Assert.False(String.IsNullOrEmpty(hash));

            VodDownload download = new VodDownload();
            Assert.True(_access.api_downloadAvailable(token.accessToken, hash, ref download));
            Assert.True(download.available);
            Assert.Equal("sig-rec", download.signature);
            // A hash that download-ready never issued must return false.
            Assert.False(_access.api_downloadAvailable(token.accessToken, "unknown", ref download));
        }

        [Fact]
        public void File_list_drops_zero_length_recordings_oldest_first()
        {
            Token token = signIn();
            List<VodFileData> files = new List<VodFileData>();
            // Covers the last two hours. Zero-length recordings must be left out, leaving the two
            // 60000 ms files oldest first.
            Assert.True(_access.api_fileList(token.accessToken, DEVICE_ID, DateTime.Now.AddHours(-2), DateTime.Now, ref files));
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, files.Select(f => f.filename.Substring(10)));
            Assert.All(files, f => Assert.Equal(60000, f.duration));
        }
    }
}
