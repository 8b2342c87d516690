/*
 * Writes settings with the IniFile classes of both viewers into a temporary folder and reads them
 * back through a new instance. The values must therefore come from the file, not from the memory
 * of the object that wrote them. Each test instance gets its own folder, which Dispose deletes
 * recursively.
 */
using System;
using System.IO;
using Xunit;

namespace Viewers.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance writes into a
        /// folder of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "inifile-" + Guid.NewGuid().ToString("N"));

        public IniFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CS1000View_settings_are_read_back_by_a_new_instance_and_keep_other_entries()
        {
            string path = Path.Combine(_dir, "CS1000View.ini");
            AiSleepView.Common.IniFile ini = new AiSleepView.Common.IniFile(path);
            ini.SetValue("SETTING", "SERVER_HOST", "old.example");
            ini.SetValue("OTHER", "SERVER_HOST", "other.example");
            // A non-ASCII value checks that the file keeps Japanese text through a write and a
            // read.
            ini.SetValue("SETTING", "HOME_NAME", "デモ施設");
            ini.SetValue("SETTING", "SERVER_HOST", "127.0.0.1:8080");

            AiSleepView.Common.IniFile reread = new AiSleepView.Common.IniFile(path);
            Assert.Equal("127.0.0.1:8080", reread.GetValue("SETTING", "SERVER_HOST", "default"));
            Assert.Equal("デモ施設", reread.GetValue("SETTING", "HOME_NAME", "default"));
            Assert.Equal("other.example", reread.GetValue("OTHER", "SERVER_HOST", "default"));
            Assert.Equal("5", reread.GetValue("SETTING", "INTERVAL_TIME", "5"));
            // A file that does not exist gives the default, just as a missing key does on the line
            // above.
            Assert.Equal("True", new AiSleepView.Common.IniFile(Path.Combine(_dir, "missing.ini")).GetValue("SETTING", "USE_HTTPS", "True"));
        }

        [Fact]
        public void EQCViewer_bools_are_stored_as_1_or_0_and_bad_values_give_the_default()
        {
            string path = Path.Combine(_dir, "EQCView.ini");
            EQCViewer.Common.IniFile ini = new EQCViewer.Common.IniFile(path);
            // Booleans are written and then read back as integers, which shows they are stored as
            // 1 and 0.
            ini.setValue("EVENT", "OUT_OF_BED", false);
            ini.setValue("EVENT", "MOTION", true);
            ini.setValue("WINDOW_POSITION", "LEFT", "abc");

            EQCViewer.Common.IniFile reread = new EQCViewer.Common.IniFile(path);
            Assert.Equal(0, reread.getValueInt("EVENT", "OUT_OF_BED", 1));
            Assert.Equal(1, reread.getValueInt("EVENT", "MOTION", 0));
            Assert.Equal(-1, reread.getValueInt("WINDOW_POSITION", "LEFT", -1));
            Assert.Equal(300, reread.getValueInt("EQC", "LIVE_TIMEOUT", 300));
        }
    }
}
