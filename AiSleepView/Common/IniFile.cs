/*
 * Reads and rewrites an INI-style settings file of [SECTION] headers and KEY=VALUE lines, matching
 * section and key names without regard to case. Every GetValue and SetValue call rereads the whole
 * file through ReadLines and finds the entry with FindKeyRow, so nothing is cached between calls.
 * SetValue then writes every line back as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AiSleepView.Common
{
    /// <summary>
    /// 設定ファイル(INI形式: [SECTION] と KEY=VALUE)の読み書きクラス
    /// </summary>
    public class IniFile
    {
        private readonly string _filePath;

        /// <summary>コンストラクタ</summary>
        /// <param name="path">INIファイルのパス(最初の書き込みで作成する)</param>
        public IniFile(string path)
        {
            _filePath = path;
        }

        /// <summary>値を取得する。セクションまたはキーが無ければ既定値を返す</summary>
        public string GetValue(string section, string key, string defaultValue)
        {
            List<string> lines = ReadLines();
            int row = FindKeyRow(lines, section, key);
            if (row < 0)
            {
                return defaultValue;
            }
            string line = lines[row];
            // The value is everything after the first '=', trimmed, so "A = b=c" yields "b=c".
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>値を保存する。他のセクションとキーはそのまま残す</summary>
        public void SetValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            string entry = key + "=" + value;
            int row = FindKeyRow(lines, section, key);
            if (row >= 0)
            {
                lines[row] = entry;
            }
            else
            {
                int header = lines.FindIndex(line => IsHeader(line, section));
                if (header >= 0)
                {
                    // The new key goes right under the first matching header, ahead of that
                    // section's existing keys.
                    lines.Insert(header + 1, entry);
                }
                else
                {
                    // With no such section, the header and key are appended at the end; a file
                    // that did not exist is created by the write below.
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
            }
            File.WriteAllLines(_filePath, lines, Encoding.UTF8);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_filePath) ? File.ReadAllLines(_filePath, Encoding.UTF8).ToList() : new List<string>();
        }

        private static bool IsHeader(string line, string section)
        {
            string text = line.Trim();
            // At least two characters are required so that '[' and ']' are separate characters.
            // The name between them is trimmed, so "[ Main ]" matches "main".
            return text.Length > 1 && text[0] == '[' && text[text.Length - 1] == ']'
                && string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>セクション内でキーのある行番号。無ければ -1</summary>
        private static int FindKeyRow(List<string> lines, string section, string key)
        {
            bool current = false;
            for (int row = 0; row < lines.Count; row++)
            {
                string text = lines[row].Trim();
                // Any line starting with '[' switches the current section, even one that is not a
                // complete header; such a line turns matching off until a real matching header
                // appears.
                if (text.StartsWith("["))
                {
                    current = IsHeader(text, section);
                    continue;
                }
                int eq = text.IndexOf('=');
                // eq > 0 skips lines without '=' and lines with an empty key. The first match
                // wins, and a repeated section is searched as well.
                if (current && eq > 0 && string.Equals(text.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return row;
                }
            }
            return -1;
        }
    }
}
