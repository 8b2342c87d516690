/*
 * These classes give the shape of a room list JSON response: a code, a comment and a count, plus
 * one BoxData per room. Every room value, including the pulse, breathing and camera values, is
 * kept as a string, so any numeric use needs parsing.
 */
namespace AiSleepView
{
    /// <summary>ルームリストJSONクラス</summary>
    internal class JsonBoxList
    {
        /// <summary>
        /// The header fields start as null, so a key missing from the response stays null; data has
        /// no initializer and is null when absent as well.
        /// </summary>
        public string code { get; set; } = null;
        public string comment { get; set; } = null;
        public string count { get; set; } = null;
        public BoxData[] data { get; set; }
    }

    /// <summary>ルームデータクラス</summary>
    internal class BoxData
    {
        /// <summary>ルーム名</summary>
        public string ROOM_NAME { get; set; }
        /// <summary>ユーザー管理No</summary>
        public string USER_NO { get; set; }
        /// <summary>ユーザー名</summary>
        public string USER_NAME { get; set; }
        /// <summary>脈値</summary>
        public string PULSE_COUNT { get; set; }
        /// <summary>脈情報</summary>
        public string PULSE_STATUS { get; set; }
        /// <summary>睡眠状態</summary>
        public string SLEEP_STATUS { get; set; }
        /// <summary>呼吸数</summary>
        public string BREATHE_COUNT { get; set; }
        /// <summary>呼吸停止信号</summary>
        public string BREATHE_STATUS { get; set; }
        /// <summary>離床フラグ</summary>
        public string OUT_OF_BED { get; set; }
        /// <summary>カメラ番号</summary>
        public string CAMERA_NO { get; set; }
    }
}
