/*
 * Checks how Main treats update.exe at start-up against the MD5 given under "update.exe" in the
 * settings JSON. It also checks the window title and the path where an outdated launcher process
 * hands over to the updater. Each test instance gets its own temp directory from PrepareStart, and
 * Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanreLix.Tests
{
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so directory is already set when
        /// updater is built from it.
        /// </summary>
        readonly string directory = Helpers.PrepareStart();
        readonly string updater;

        public LauncherTests()
        {
            updater = Path.Combine(directory, "update.exe");
        }

        public void Dispose() => Directory.Delete(directory, true);

        /// <summary>
        /// Lowercase hex with the dashes removed, the same form as the hash in the settings.
        /// </summary>
        static string Md5(string file)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLower();
        }

        [Fact]
        public void Updater_is_downloaded_when_missing_or_different_and_kept_when_it_matches()
        {
            string expected = (string)JObject.Parse(Program.LauncherSettings)["update.exe"];
            // The first pass has no file and the second has wrong content; both passes must end
            // with the hash from the settings.
            foreach (bool present in new[] { false, true })
            {
                if (present)
                    File.WriteAllText(updater, "old updater");
                // Built on the Ui thread and disposed at once: only what the constructor does to
                // update.exe is checked.
                Ui.Run(() => new Main().Dispose());
                Assert.Equal(expected, Md5(updater));
            }

            var written = new DateTime(2020, 1, 1);
            // A timestamp that is still unchanged after one more start shows that a matching file
            // is not written again.
            File.SetLastWriteTime(updater, written);
            Ui.Run(() => new Main().Dispose());
            Assert.Equal(written, File.GetLastWriteTime(updater));
        }

        [Fact]
        public void Downloaded_updater_that_does_not_match_the_settings_is_deleted()
        {
            // No download can match this all-zero hash.
            Program.LauncherSettings = "{\"update.exe\": \"00000000000000000000000000000000\", \"SettingsLauncher\": {\"Version\": \"1.1\"}}";

            // The constructor must throw InvalidDataException, and the file must be gone
            // afterwards.
            Assert.Throws<InvalidDataException>(() => new Main());
            Assert.False(File.Exists(updater));
        }

        [Fact]
        public void Window_title_carries_the_settings_version()
        {
            var main = Ui.Run(() => { var form = new Main(); form.Show(); return form; });
            Assert.Equal("GalveTro version: 1.1", Ui.Run(() => main.Text));
            Ui.Run(() => main.Dispose());
        }

        [Fact]
        public void Outdated_launcher_starts_the_updater_and_ends_itself()
        {
            string server = Helpers.RepoFile(Path.Combine("stubs", "update-server.sh"));
            // Runs the server script with 1.2, newer than the launcher's 1.1; the finally block
            // runs it again without an argument, whatever the outcome.
            Process.Start("bash", $"\"{server}\" 1.2").WaitForExit();
            try
            {
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanreLix.exe")}\"")
                {
                    WorkingDirectory = directory,
                    UseShellExecute = false
                };
                using (var launcher = Process.Start(start))
                {
                    // A launcher still running after 60 s is killed, so no process outlives the
                    // test.
                    bool ended = launcher.WaitForExit(60000);
                    if (!ended)
                        launcher.Kill();
                    Assert.True(ended);
                }
                // update.exe appends to update.log in its working directory, so the file appearing
                // in directory shows it was started there.
                Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(directory, "update.log"))));
            }
            finally
            {
                Process.Start("bash", $"\"{server}\"").WaitForExit();
            }
        }
    }
}
