// Stand-in for the sleep-monitor server's json.php (see Program.cs). State: the facility's login,
// its room boxes, the nights of each user (dates kept as days before today) and the camera account.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public class SleepMonitor
    {
        private const int MINUTES_A_NIGHT = 1440;   // 12:00 から翌 12:00 まで 1 分ごと

        private readonly JObject _facility;
        private readonly JArray _boxes;
        private readonly JArray _nights;
        private readonly JObject _patterns;
        private readonly JObject _eqcUser;

        public SleepMonitor(JObject data)
        {
            _facility = (JObject)data["facility"];
            _boxes = (JArray)data["boxes"];
            _nights = (JArray)data["nights"];
            _patterns = (JObject)data["patterns"];
            _eqcUser = (JObject)data["eqcuser"];
        }

        /// <param name="cameraApiRoot">the camera API root handed over as API_URL</param>
        public Reply Handle(NameValueCollection query, string cameraApiRoot)
        {
            lock (this)
            {
                if (query["home_id"] != (string)_facility["home_id"]
                    || query["user_login"] != (string)_facility["user_login"]
                    || query["user_pass"] != (string)_facility["user_pass"])
                {
                    return Reply.Json(200, answer("401", null));
                }

                string q = query["q"];
                string type = query["type"];
                if (q == "pc" && type == "list")
                {
                    JObject result = answer("200", new JArray(_boxes.Select(box => box.DeepClone())));
                    result["count"] = _boxes.Count.ToString();
                    return Reply.Json(200, result);
                }
                if (q == "pc" && type == "eqcuser")
                {
                    JObject user = (JObject)_eqcUser.DeepClone();
                    user["API_URL"] = cameraApiRoot;
                    return Reply.Json(200, answer("200", new JArray(user)));
                }
                if (q == "reports" && type == "report")
                {
                    // date='yyyy-MM-dd','yyyy-MM-dd',...
                    HashSet<DateTime> dates = new HashSet<DateTime>(
                        (query["date"] ?? String.Empty).Split(',').Select(d => d.Trim().Trim('\''))
                            .Where(d => d.Length > 0).Select(d => DateTime.Parse(d).Date));
                    JArray found = new JArray(nightsOf(query["user_no"]).Where(n => dates.Contains(nightDate(n))).Select(nightJson));
                    return Reply.Json(200, answer("200", found));
                }
                if (q == "report" && type == "report")
                {
                    DateTime date = DateTime.Parse(query["date"]).Date;
                    JToken night = nightsOf(query["user_no"]).FirstOrDefault(n => nightDate(n) == date);
                    if (night == null)
                    {
                        return Reply.Json(200, answer("404", null));
                    }
                    return Reply.Json(200, answer("200", new JArray(nightJson(night))));
                }
                return Reply.Json(200, answer("400", null));
            }
        }

        private static JObject answer(string code, JArray data)
        {
            JObject result = new JObject();
            result["code"] = code;
            result["comment"] = String.Empty;
            if (data != null)
            {
                result["data"] = data;
            }
            return result;
        }

        private IEnumerable<JToken> nightsOf(string userNo)
        {
            return _nights.Where(n => (string)n["user_no"] == userNo);
        }

        private static DateTime nightDate(JToken night)
        {
            return DateTime.Today.AddDays(-(int)night["days_ago"]);
        }

        /// <summary>
        /// A night as the client reads it: the stage codes, heart rate and breathing rate of each
        /// minute, computed from the stage pattern (segments of [start minute, length, code]).
        /// Minutes no segment covers have code 7 (no measurement); rates are 0 unless in bed.
        /// </summary>
        private JObject nightJson(JToken night)
        {
            string[] codes = Enumerable.Repeat("7", MINUTES_A_NIGHT).ToArray();
            foreach (JArray segment in (JArray)_patterns[(string)night["pattern"]])
            {
                int start = (int)segment[0];
                for (int m = start; m < Math.Min(start + (int)segment[1], MINUTES_A_NIGHT); m++)
                {
                    codes[m] = (string)segment[2];
                }
            }
            int hrBase = (int)night["hr"];
            int rrBase = (int)night["rr"];
            bool[] inBed = codes.Select(c => c != "6" && c != "7").ToArray();

            JObject result = new JObject();
            result["DATE"] = nightDate(night).ToString("yyyy-MM-dd");
            foreach (string key in new[] { "SLEEP_TIME", "OUT_BED", "SLEEP_QUALITY", "BREATHE_EVENT", "FLUCTUATION" })
            {
                result[key] = (string)night[key];
            }
            result["DATA"] = String.Join(",", codes);
            result["HR"] = String.Join(",", Enumerable.Range(0, MINUTES_A_NIGHT).Select(m => inBed[m] ? hrBase + (m * 7 % 11) - 5 : 0));
            result["RR"] = String.Join(",", Enumerable.Range(0, MINUTES_A_NIGHT).Select(m => inBed[m] ? rrBase + (m * 3 % 5) - 2 : 0));
            return result;
        }
    }
}
