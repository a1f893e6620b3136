/*
 * Drives one shared, visible Main window through its private controls on the Ui thread, clicking
 * and reading them by field name. Each test replaces the files in the Music folder, waits for the
 * track list to match them, and then plays, pauses, seeks or skips. The checks read the label, the
 * position bar, the current track's reader time and the server's status for the mount named by
 * player.id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LanreLix.Tests
{
    // Main keeps its track list and current track in static fields: the tests share one window, as the
    // program has one, and each test stocks the Music folder with tracks of its own.
    public class PlayerFixture : IDisposable
    {
        /// <summary>
        /// Tests write their tracks here and expect the track list to follow.
        /// </summary>
        public readonly string Music = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Music");
        public readonly Main Main;

        public PlayerFixture()
        {
            // Gives Main a fresh directory and the settings before it is constructed.
            Helpers.PrepareStart();
            if (Directory.Exists(Music))
                Directory.Delete(Music, true);
            // Replaces the static Tracks list with an empty one, so tracks from an earlier Main do
            // not carry over.
            typeof(Main).GetProperty("Tracks", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<Track>());
            Main = Ui.Run(() => { var main = new Main(); main.Show(); return main; });
        }

        public void Dispose()
        {
            // Stops playback before the static current track is cleared and the window disposed;
            // the sleeps give each step time to take effect before the next one.
            if (!Main.IsPaused)
                Ui.Run(() => Ui.Control<Button>(Main, "btn_pause").PerformClick());
            Thread.Sleep(500);
            typeof(Main).GetField("_currentTrack", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Thread.Sleep(500);
            Ui.Run(() => Main.Dispose());
            Directory.Delete(Music, true);
        }
    }

    public class PlayerTests : IClassFixture<PlayerFixture>
    {
        readonly PlayerFixture fixture;
        readonly Main main;

        public PlayerTests(PlayerFixture fixture)
        {
            this.fixture = fixture;
            main = fixture.Main;
        }

        /// <summary>
        /// Each entry is name and duration, e.g. "Listed.mp3 00:00:06".
        /// </summary>
        string[] Listed() => Ui.Run(() => Ui.Control<ListView>(main, "trackListView").Items.Cast<ListViewItem>()
            .Select(i => i.Text + " " + i.SubItems[1].Text).ToArray());

        string Label() => Ui.Run(() => Ui.Control<Label>(main, "lb_trackname").Text);

        int Position() => Ui.Run(() => Ui.Control<TrackBar>(main, "trackBar1").Value);

        void Click(string button) => Ui.Run(() => Ui.Control<Button>(main, button).PerformClick());

        // Leaves only these tracks in the Music folder and waits for the list to follow it.
        string[] Stock(double seconds, params string[] names)
        {
            // Deletes every file in Music, then writes only the named tracks.
            foreach (var file in Directory.GetFiles(fixture.Music))
                File.Delete(file);
            foreach (var name in names)
                Helpers.WriteMp3(Path.Combine(fixture.Music, name + ".mp3"), seconds);
            // Waits until the list holds exactly these names, none missing and none left over.
            Assert.True(Helpers.WaitFor(() => Listed().Length == names.Length && names.All(n => Listed().Any(l => l.StartsWith(n + ".mp3")))));
            // Returns the names in the list's own order, not in the order they were given; the
            // next and previous checks rely on this.
            return Listed().Select(l => l.Substring(0, l.IndexOf(".mp3"))).ToArray();
        }

        void Pick(string name) => Ui.Run(() =>
        {
            var list = Ui.Control<ListView>(main, "trackListView");
            list.Items.Cast<ListViewItem>().First(i => i.Text == name + ".mp3").Selected = true;
            // Selecting an item alone is not enough here; the protected OnMouseUp is called
            // through reflection to act as a left-button release.
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
        });

        /// <summary>
        /// The label defaults to the name; a long name passes its shortened form instead.
        /// </summary>
        void Play(string name, string label = null)
        {
            Pick(name);
            Assert.True(Helpers.WaitFor(() => Label() == (label ?? name)));
            // Playback is resumed only if it is paused, then the test waits for the position bar
            // to move past 0.
            if (main.IsPaused)
                Click("btn_pause");
            Assert.True(Helpers.WaitFor(() => Position() > 0));
        }

        [Fact]
        public void Track_list_follows_the_music_folder()
        {
            Stock(6, "Listed");
            Assert.Equal(new[] { "Listed.mp3 00:00:06" }, Listed());

            Helpers.WriteMp3(Path.Combine(fixture.Music, "Short.mp3"), 3);
            File.WriteAllText(Path.Combine(fixture.Music, "Broken.mp3"), "not an mp3");
            File.Delete(Path.Combine(fixture.Music, "Listed.mp3"));
            Form box = null;
            Assert.True(Helpers.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Ошибка")) != null));
            Assert.Contains(box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(f => f.GetValue(box)).OfType<string>(), text => text.Contains("Broken.mp3"));
            box.Invoke(new Action(box.Close));
            File.Delete(Path.Combine(fixture.Music, "Broken.mp3"));

            Assert.True(Helpers.WaitFor(() => Listed().Length == 0));
        }

        [Fact]
        public void Play_streams_the_picked_track_to_the_player_mount()
        {
            const string name = "A track name that is longer than thirty letters";
            Stock(10, name);
            // The label keeps the first 30 characters and adds "...": "A track name that is longer
            // th" is exactly 30.
            Play(name, "A track name that is longer th...");

            // The id read from player.id is also the mount path the track is streamed to.
            string playerId = File.ReadAllText(Path.Combine(Main.currentDirectory, "player.id"));
            Assert.Matches("^[0-9a-f]{32}$", playerId);
            Assert.True(Helpers.WaitFor(() => Helpers.Source("/" + playerId) != null));
            // The stream's server name carries the settings version, and its type is audio/mpeg.
            Assert.Equal("GalveTro 1.1", (string)Helpers.Source("/" + playerId)["server_name"]);
            Assert.Equal("audio/mpeg", (string)Helpers.Source("/" + playerId)["server_type"]);
            using (var client = new WebClient { Credentials = new NetworkCredential("admin", "admin") })
                Assert.Contains("<public>1</public>", client.DownloadString("http://127.0.0.1:8000/admin/stats?mount=/" + playerId));
            int position = Position();
            Assert.True(Helpers.WaitFor(() => Position() > position));

            // Picking the playing track again starts it over, and the loop that played it ends.
            Assert.True(Helpers.WaitFor(() => Played().TotalSeconds > 1));
            Pick(name);
            // Taken after the first restart, so it refers to the loop started by that restart.
            var playing = main.StreamTask;
            Assert.True(Helpers.WaitFor(() => Played().TotalSeconds < 1));
            Pick(name);
            // The second pick must end the loop captured above.
            Assert.True(Helpers.WaitFor(() => playing.IsCompleted));
        }
    
        /// <summary>
        /// Reads the reader time of the static current track; this fails once the fixture has
        /// cleared that track.
        /// </summary>
        TimeSpan Played() => ((Track)typeof(Main).GetField("_currentTrack", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Reader.CurrentTime;

        [Fact]
        public void Pause_stops_the_frames_and_play_goes_on_where_it_stopped()
        {
            Stock(20, "Paused");
            Play("Paused");
            Thread.Sleep(1000);

            Click("btn_pause");
            Assert.True(main.IsPaused);
            var stopped = Played();
            Thread.Sleep(1500);
            // Reader time must not move during 1.5 s of pause.
            Assert.Equal(stopped, Played());

            Click("btn_pause");
            Assert.False(main.IsPaused);
            Thread.Sleep(300);
            // After 300 ms of play, time must be between the paused point and 3 s past it, so
            // playback went on from there rather than from the start.
            Assert.InRange(Played(), stopped, stopped + TimeSpan.FromSeconds(3));
        }

        [Fact]
        public void Next_and_previous_move_through_the_list_and_wrap_around()
        {
            var names = Stock(30, "First", "Second", "Third");
            // Starts at the last of the three tracks.
            Play(names[2]);

            Click("btn_track_next");
            // Next from the last track wraps around to the first.
            Assert.True(Helpers.WaitFor(() => Label() == names[0]));
            Click("btn_track_prev");
            // Previous from the first track wraps around to the last, and previous again goes to
            // the middle one.
            Assert.True(Helpers.WaitFor(() => Label() == names[2]));
            Click("btn_track_prev");
            Assert.True(Helpers.WaitFor(() => Label() == names[1]));
        }

        [Fact]
        public void Letting_go_of_the_position_bar_seeks_to_that_share()
        {
            Stock(60, "Seek");
            Play("Seek");

            Ui.Run(() =>
            {
                var bar = Ui.Control<TrackBar>(main, "trackBar1");
                bar.Value = 50;
                // Calls the handler for losing mouse capture, as if the user let go of the bar.
                typeof(Control).GetMethod("OnMouseCaptureChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
            });
            // The checks treat the bar as out of 100: 50 on a 60 s track is about 30 s, with up to
            // 10 s allowed for playback since then.
            Assert.InRange(Played().TotalSeconds, 29, 40);
            Thread.Sleep(500);
            Assert.InRange(Position(), 49, 70);
        }

        [Fact]
        public void End_of_track_plays_the_next_one_or_repeats_it()
        {
            // 5.2 s gives 201 frames, about 5.25 s per track, so each track ends well within the
            // 15 s waits.
            var names = Stock(5.2, "Ending", "Following");
            Play(names[0]);
            // At the end of the first track, the next one starts without any click.
            Assert.True(Helpers.WaitFor(() => Label() == names[1], 15000));

            Ui.Run(() => Ui.Control<CheckBox>(main, "cb_repeat").Checked = true);
            try
            {
                // With repeat on, the bar must climb to 90 and then fall below 50 while the label
                // stays on the same track.
                Assert.True(Helpers.WaitFor(() => Position() >= 90, 15000));
                Assert.True(Helpers.WaitFor(() => Position() < 50, 15000));
                Assert.Equal(names[1], Label());
            }
            finally
            {
                // Unchecked in finally, because the window and its checkbox carry over to the
                // following tests.
                Ui.Run(() => Ui.Control<CheckBox>(main, "cb_repeat").Checked = false);
            }
        }
    }
}
