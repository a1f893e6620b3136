/*
 * Shared test plumbing: it writes silent MP3 data, reads the radio server's JSON status for one
 * mount, resets Main's static start state, and polls for conditions. Ui keeps one STA thread
 * running a message loop, and every form call goes through its hidden control. Parallel runs are
 * off because Main.currentDirectory, Program.LauncherSettings and the server are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanreLix.Tests
{
    static class Helpers
    {
        public const string Password = "<icecast-source-password>";

        // One MPEG-1 Layer III frame: 128 kbit/s, 44.1 kHz, 1152 samples (26 ms), silent.
        public static byte[] Frame()
        {
            // Only the first three bytes are non-zero, so 0xFF occurs once per frame, at its
            // start; LibshoutTests finds frame boundaries by this.
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
            return frame;
        }

        /// <summary>
        /// Writes frames while i &lt; seconds*44100/1152 + 1. For 6 s that bound is 230.69, so 231
        /// frames are written, about 6.03 s of sound.
        /// </summary>
        public static void WriteMp3(string path, double seconds)
        {
            using (var file = File.Create(path))
                for (int i = 0; i < seconds * 44100 / 1152 + 1; i++)
                    file.Write(Frame(), 0, 417);
        }

        // The radio server's entry for a mount, or null when no source is on it.
        public static JObject Source(string mount)
        {
            using (var client = new WebClient())
            {
                var source = JObject.Parse(client.DownloadString("http://127.0.0.1:8000/status-json.xsl"))["icestats"]["source"];
                // Treats source as absent, as one object or as an array, and turns each case into
                // an array.
                var sources = source == null ? new JToken[0] : source is JArray ? source.ToArray() : new[] { source };
                // Matches on the end of listenurl, so the mount passed in must keep its leading
                // slash.
                return sources.Cast<JObject>().FirstOrDefault(s => ((string)s["listenurl"]).EndsWith(mount));
            }
        }

        // Gives Main a fresh current directory and the settings that the update-server stand-in serves, as at start.
        public static string PrepareStart()
        {
            Main.currentDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Main.currentDirectory);
            using (var client = new WebClient())
                Program.LauncherSettings = client.DownloadString("https://updates.example/cdn/app/settings.json");
            return Main.currentDirectory;
        }

        /// <summary>
        /// Tests the condition before each 100 ms sleep, so a condition that is already true
        /// returns at once.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static string RepoFile(string relative)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, relative)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }
    }

    // The forms of the tests live on one thread that runs the message loop, as the program's own does.
    static class Ui
    {
        static readonly Control host = Start();

        static Control Start()
        {
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                // Reading Handle creates the window on this thread, which Invoke needs; ready is
                // set only after that.
                var handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            // A background thread does not keep the test process alive once the tests end.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        }

        public static T Run<T>(Func<T> action) => (T)host.Invoke(action);

        public static void Run(Action action) => host.Invoke(action);

        /// <summary>
        /// Reads a private instance field of Main by name, which is how the tests reach its
        /// controls.
        /// </summary>
        public static T Control<T>(Main main, string name) =>
            (T)typeof(Main).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
    }
}
