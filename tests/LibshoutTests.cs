/*
 * Runs the Libshout wrapper against the local radio server on port 8000, checking it through the
 * server's status JSON and a listener's HTTP stream. Each test opens its own mount, named with a
 * new GUID, so no two tests share a source. The checks cover the constructors, open failures,
 * blocking and non-blocking sends, stream details and metadata, closing, and the version string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using icecastSource;
using Xunit;

namespace LanreLix.Tests
{
    public class LibshoutTests
    {
        static string NewMount() => "/test-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Configures protocol, host, port, password, format and mount, but leaves the connection
        /// to the caller's Open.
        /// </summary>
        static Libshout Unopened(string mount, int port = 8000, string password = Helpers.Password)
        {
            var shout = new Libshout();
            shout.SetProtocol((int)Libshout.PROTOCOL.HTTP);
            shout.SetHost("127.0.0.1");
            shout.SetPort(port);
            shout.SetPassword(password);
            shout.SetFormat((int)Libshout.FORMAT.MP3);
            shout.SetMount(mount);
            return shout;
        }

        // Feeds frames in the background, as a streaming source does, until the returned action stops it.
        static Action Stream(Libshout shout)
        {
            var cancel = new CancellationTokenSource();
            // Send is called with each 417-byte frame, one after another, until the token is
            // cancelled.
            var sending = Task.Run(() => { while (!cancel.IsCancellationRequested) shout.Send(Helpers.Frame(), 417); });
            // Waiting for the task means no Send is still running when the caller goes on to
            // Close.
            return () => { cancel.Cancel(); sending.Wait(); };
        }

        static byte[] Listen(string mount, int count)
        {
            var request = WebRequest.Create("http://127.0.0.1:8000" + mount);
            request.Timeout = 10000;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                var data = new byte[count];
                int read = 0;
                // Read may return fewer bytes than asked for, so the loop keeps reading until
                // count bytes are in.
                while (read < count)
                    read += stream.Read(data, read, count - read);
                return data;
            }
        }

        [Fact]
        public void Full_constructor_and_setters_with_open_each_connect_a_source()
        {
            string first = NewMount(), second = NewMount();
            // Only the full constructor is used for this source, with no Open call, and it must
            // already be connected.
            var full = new Libshout(Libshout.PROTOCOL.HTTP, "radio.example", 8000, Helpers.Password, Libshout.FORMAT.MP3, true, "Test", first);
            var plain = Unopened(second);
            plain.Open();

            Assert.True(full.IsConnected());
            Assert.True(plain.IsConnected());
            Assert.True(Helpers.WaitFor(() => Helpers.Source(first) != null && Helpers.Source(second) != null));
            full.Close();
            plain.Close();
        }

        [Fact]
        public void Open_throws_the_library_error_for_a_wrong_password_or_no_server()
        {
            // The two failing cases are a wrong password and port 8009, where no server listens.
            foreach (var shout in new[] { Unopened(NewMount(), password: "wrong"), Unopened(NewMount(), port: 8009) })
            {
                var error = Assert.Throws<IOException>(() => shout.Open());
                Assert.False(string.IsNullOrEmpty(error.Message));
                // The exception's message must be the same text that GetError reports.
                Assert.Equal(shout.GetError(), error.Message);
                Assert.False(shout.IsConnected());
            }
        }

        [Fact]
        public void Send_and_Sendraw_reach_a_listener_at_the_stream_pace()
        {
            string mount = NewMount();
            var shout = Unopened(mount);
            shout.Open();
            var timer = Stopwatch.StartNew();
            for (int i = 0; i < 77; i++)
            {
                shout.Send(Helpers.Frame(), 417);
                shout.Sendraw(Helpers.Frame(), 417);
            }
            // 154 frames are 4 s of sound: Send and Sendraw wait for the stream's pace.
            Assert.True(timer.Elapsed.TotalSeconds > 2, timer.Elapsed.ToString());
            // Once the blocking sends return, nothing is left queued and the delay is under a
            // second.
            Assert.Equal(0, shout.GetQueueLen());
            Assert.True(shout.GetDelay() < 1000);
            shout.Sync();

            var stop = Stream(shout);
            // Reads 4096 bytes from the mount while Stream keeps frames coming.
            var heard = Listen(mount, 4096);
            stop();
            // Every byte outside the headers is zero, so the first 0xFF is a frame start even if
            // the listener joined mid-frame.
            int frame = Array.IndexOf(heard, (byte)0xFF);
            // The upper bound keeps frame + 419 inside the buffer: 3675 + 419 = 4094.
            Assert.InRange(frame, 0, 4096 - 421);
            // The next header must follow exactly 417 bytes after the first.
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0x90, 0xFF, 0xFB, 0x90 }, new[] { heard[frame], heard[frame + 1], heard[frame + 2], heard[frame + 417], heard[frame + 418], heard[frame + 419] });
            shout.Close();
        }

        [Fact]
        public void NonBlocking_open_reports_busy_then_connects_and_sends()
        {
            string mount = NewMount();
            var shout = Unopened(mount);
            shout.SetNonBlocking(true);

            // A non-blocking Open still in progress throws instead of waiting; the connection then
            // completes in the background.
            Assert.Throws<IOException>(() => shout.Open());
            Assert.True(Helpers.WaitFor(() => shout.IsConnected()));
            shout.Send(Helpers.Frame(), 417);
            Assert.True(Helpers.WaitFor(() => Helpers.Source(mount) != null));
            shout.Close();
        }

        [Fact]
        public void Stream_description_set_before_open_shows_on_the_server()
        {
            string mount = NewMount();
            var shout = Unopened(mount);
            shout.SetName("Test radio");
            shout.SetDescription("Test description");
            shout.SetGenre("Test genre");
            shout.SetUrl("http://example.com/radio");
            // The bitrate is set before Open, so it goes to the server with the connection.
            shout.SetInfo(Libshout.INFO_BITRATE, "128");
            shout.Open();
            var stop = Stream(shout);

            // Waits for bitrate to appear, then takes one snapshot that all the checks below read.
            Assert.True(Helpers.WaitFor(() => Helpers.Source(mount)?["bitrate"] != null));
            var source = Helpers.Source(mount);
            stop();
            Assert.Equal("Test radio", (string)source["server_name"]);
            Assert.Equal("Test description", (string)source["server_description"]);
            Assert.Equal("Test genre", (string)source["genre"]);
            Assert.Equal("http://example.com/radio", (string)source["server_url"]);
            Assert.Equal("128", (string)source["bitrate"]);
            shout.Close();
        }

        [Fact]
        public void SetMeta_song_becomes_the_title_of_a_streaming_mount()
        {
            string mount = NewMount();
            var shout = Unopened(mount);
            shout.Open();
            var stop = Stream(shout);

            // Metadata is sent only after the mount shows as live, so the title update has a
            // source to attach to.
            Assert.True(Helpers.WaitFor(() => Helpers.Source(mount) != null));
            shout.SetMeta("song", "Artist - Title");
            Assert.True(Helpers.WaitFor(() => (string)Helpers.Source(mount)["title"] == "Artist - Title"));
            stop();
            shout.Close();
        }

        [Fact]
        public void Close_takes_the_source_off_the_server()
        {
            string mount = NewMount();
            var shout = Unopened(mount);
            shout.Open();
            Assert.True(Helpers.WaitFor(() => Helpers.Source(mount) != null));

            shout.Close();
            // Close must remove the mount from the status within the wait.
            Assert.True(Helpers.WaitFor(() => Helpers.Source(mount) == null));
        }

        [Fact]
        public void GetVersion_returns_the_library_version()
        {
            Assert.Matches(new Regex(@"^\d+\.\d+\.\d+"), Libshout.GetVersion());
        }
    }
}
