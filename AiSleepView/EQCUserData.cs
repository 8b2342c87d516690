/*
 * Shapes for JSON deserialization: a response with a code, a comment and an array of records, each
 * holding a mail address, password and API URL.
 */
using System;

namespace AiSleepView
{
    class EQCUserData
    {
        public String USER_MAIL { get; set; }
        public String PASSWORD { get; set; }
        public String API_URL { get; set; }
    }

    class JsonEQCUser {
        public String code { get; set; }
        public String comment { get; set; }
        public EQCUserData[] data { get; set; }
    }
}
