/*
 * Shared helpers. One converts UNIX seconds to UTC DateTime values from a fixed epoch. The other
 * looks up strings in the assembly's EQCViewer.Properties.Resources table through a
 * ResourceManager created once.
 */
using System;
using System.Resources;

namespace EQCViewer.Common
{
    /// <summary>
    /// 共通処理
    /// </summary>
    public static class util
    {
        private static readonly DateTime _dtUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // 文字列リソース (Properties/Resources.resx)。WPF の Application が無くても読める。
        private static readonly ResourceManager _resourceManager = new ResourceManager("EQCViewer.Properties.Resources", typeof(util).Assembly);

        /// <summary>
        /// 指定した名前の文字列リソースを返す
        /// </summary>
        public static String getStringFromResource(String name)
        {
            return _resourceManager.GetString(name);
        }

        /// <summary>
        /// UNIX時刻(秒)をUTCのDateTimeに変換する
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // Counts seconds from midnight UTC at the epoch: 86400 gives one day later, and
            // negative values give earlier times.
            return _dtUnixEpoch.AddSeconds(unixTimeStamp);
        }
    }
}
