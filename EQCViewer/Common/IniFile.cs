/*
 * Reads and writes an INI-style settings file of [SECTION] headers and KEY=VALUE lines, with
 * section and key names compared case-insensitively. Each call rereads the file through readLines
 * and locates the key with findKey. setValue replaces that line or inserts a new one, then
 * rewrites the whole file as UTF-8. The bool overload stores 1 or 0 through the string version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EQCViewer.Common
{
    /// <summary>
    /// INIファイル([SECTION] と KEY=VALUE の行)の読み書き
    /// </summary>
    public class IniFile
    {
        private readonly String _path;

        public IniFile(String path)
        {
            _path = path;
        }

        /// <summary>
        /// 数値で取得する。キーが無い、または数値でない場合は既定値
        /// </summary>
        public int getValueInt(String section, String key, int defaultValue)
        {
            List<String> lines = readLines();
            int index = findKey(lines, section, key);
            int value;
            // The text after the first '=' is trimmed and parsed. "Width= 800" gives 800, while
            // "Width=abc", an empty value or a number too large for int falls back to
            // defaultValue.
            if (index >= 0 && int.TryParse(lines[index].Substring(lines[index].IndexOf('=') + 1).Trim(), out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// 文字列で保存する。他のセクションとキーはそのまま残す
        /// </summary>
        public void setValue(String section, String key, String value)
        {
            List<String> lines = readLines();
            int index = findKey(lines, section, key);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionIndex = lines.FindIndex(line => isSection(line, section));
                if (sectionIndex < 0)
                {
                    // With no such section yet, the header and key go at the end; a missing file
                    // is created by the write below.
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    // Inserted just after the header, so the new key comes before the section's
                    // existing keys.
                    lines.Insert(sectionIndex + 1, key + "=" + value);
                }
            }
            File.WriteAllLines(_path, lines, Encoding.UTF8);
        }

        /// <summary>
        /// 真偽値を 1 / 0 で保存する
        /// </summary>
        public void setValue(String section, String key, bool value)
        {
            // Stored as "1" or "0", which getValueInt reads back as 1 or 0.
            setValue(section, key, value ? "1" : "0");
        }

        private List<String> readLines()
        {
            if (!File.Exists(_path))
            {
                return new List<String>();
            }
            return new List<String>(File.ReadAllLines(_path, Encoding.UTF8));
        }

        private static bool isSection(String line, String section)
        {
            String text = line.Trim();
            // The name between the brackets is trimmed before comparing, so "[ View ]" matches
            // "view".
            return text.StartsWith("[") && text.EndsWith("]")
                && String.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        // セクション内のキーの行番号。無ければ -1
        private static int findKey(List<String> lines, String section, String key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                String text = lines[i].Trim();
                if (text.StartsWith("["))
                {
                    // Every line starting with '[' resets the state. If it does not name the
                    // wanted section, keys are ignored until a matching header appears.
                    inSection = isSection(text, section);
                }
                else if (inSection && text.Contains("=")
                    && String.Equals(text.Substring(0, text.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first match is returned; a repeat of the key further down is never
                    // reached.
                    return i;
                }
            }
            return -1;
        }
    }
}
