/*
 * Streams mp3 files from a Music folder beside the executable to an Icecast server as raw frames
 * through a Libshout connection, and lists them in a form with play controls. Before building the
 * UI, the constructor checks update.exe's MD5 against the launcher settings JSON and downloads it
 * when it is missing or differs. If the settings version differs from Program.LauncherVersion, it
 * starts update.exe and kills this process. The track list is rescanned every five seconds on the
 * UI thread. Selection, next and previous each run PlayTrack on a pool task, and the static
 * _currentTrack and _playNumber let the newest call end the loop of the older one.
 */
using Newtonsoft.Json.Linq;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using icecastSource;

namespace LanreLix
{
    public partial class Main : Form
    {

        public Task StreamTask
        {
            get { return _streamTask; }
            private set { _streamTask = value; }
        }

        /// <summary>
        /// BitConverter gives dash-joined pairs such as "AB-CD"; removing dashes and lowercasing
        /// yields "abcd", the form compared with the settings value.
        /// </summary>
        string HashToMD5(string file)
        {
            using (var stream = File.OpenRead(file))
            using (var md5 = new MD5CryptoServiceProvider())
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
        }

        public bool IsPaused { get; set; } = true;

        /// <summary>
        /// Captured once when the type initializes; the updater paths use it, while the music
        /// folder uses BaseDirectory, which can differ.
        /// </summary>
        public static string currentDirectory = Environment.CurrentDirectory;
        private static Track _currentTrack = null;
        private static Task _streamTask = null;
        /// <summary>
        /// Bumped by every PlayTrack call; a running loop continues only while its own number is
        /// still the latest.
        /// </summary>
        private static int _playNumber = 0;
        Libshout icecast;
        /// <summary>
        /// Milliseconds from icecast.GetDelay stored while paused, added to the read position once
        /// on resume and then reset to 0.
        /// </summary>
        static int LastDelay = 0; 

        /// <summary>
        /// Static list with one Track per accepted file, matched to files on disk by FullPath.
        /// </summary>
        static List<Track> Tracks { get; set; } = new List<Track>();
        
        public Main()
        {
            JObject JsonOb = JObject.Parse(Program.LauncherSettings);

            // DownloadUpdater throws if the fresh file still mismatches, which aborts construction
            // of the form.
            if (File.Exists(currentDirectory + "\\update.exe"))
            {
                if ((string)JsonOb["update.exe"] != HashToMD5(currentDirectory + "\\update.exe"))
                    DownloadUpdater(currentDirectory + "\\update.exe", (string)JsonOb["update.exe"]);
            }else
                DownloadUpdater(currentDirectory + "\\update.exe", (string)JsonOb["update.exe"]);

            // A version mismatch hands control to update.exe and kills this process before any
            // control exists.
            if ((string)JsonOb["SettingsLauncher"]["Version"] != Program.LauncherVersion)
            {
                Process.Start("update.exe");
                Process.GetCurrentProcess().Kill();
                return;
            }

            InitializeComponent();

            LoadTracks();

            // The discarded task loops for the life of the process; Invoke is needed because
            // LoadTracks changes trackListView.
            _=Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(5000);
                    Invoke(new EventHandler((e, r) =>
                    {
                        LoadTracks();
                    }));
                }
            });
        }

        /// <summary>
        /// Overwrites path, then deletes it and throws InvalidDataException when expectedHash is
        /// null or empty or the MD5 differs ignoring case.
        /// </summary>
        private void DownloadUpdater(string path, string expectedHash)
        {
            using (var client = new System.Net.WebClient())
                client.DownloadFile("https://updates.example/cdn/app/update.exe", path);

            if (string.IsNullOrEmpty(expectedHash) || !string.Equals(HashToMD5(path), expectedHash, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(path);
                throw new InvalidDataException("The downloaded update.exe does not match the expected hash.");
            }
        }

        /// <summary>
        /// Keeps Tracks and the list view in step with *.mp3 files in three passes: add new files,
        /// drop rows whose text names no file, drop tracks whose path is gone.
        /// </summary>
        public void LoadTracks()
        {
            string musicPath = AppDomain.CurrentDomain.BaseDirectory + "\\Music";

            if(!Directory.Exists(musicPath))
                Directory.CreateDirectory(musicPath);

            string[] songs = Directory.GetFiles(musicPath,"*.mp3");

            foreach (string songPath in songs)
                if (Tracks.FirstOrDefault(t => t?.FullPath == songPath) == null)
                {
                    try
                    {
                        using (Mp3FileReader mp3 = new Mp3FileReader(songPath))
                        {
                            // Files under 5 seconds are never added, so each scan opens them
                            // again.
                            if (mp3.TotalTime.TotalSeconds >= 5)
                            { 
                                var track = new Track(Path.GetFileName(songPath), mp3.TotalTime, songPath);

                                Tracks.Add(track);
                        
                                // Duration as hh:mm:ss; 3 min 5 s shows 00:03:05.
                                var item = new ListViewItem(new string[] { track.Name, track.TotalLength.ToString(@"hh\:mm\:ss") });
                        
                                trackListView.Items.Add(item);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // An unreadable file is never added, so this error reappears on every scan
                        // until the file is removed.
                        MessageBox.Show($"Не удалось добавить трек: {Path.GetFileName(songPath)}, удалите его из папки. \n {e.Message}", "Ошибка", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

            foreach (ListViewItem tlItem in trackListView.Items)
            {
                if (songs.FirstOrDefault(p => Path.GetFileName(p) == tlItem.Text) == null)
                    trackListView.Items.Remove(tlItem);
            }

            // ToList iterates a copy so Remove can change Tracks safely during the pass.
            foreach (var track in Tracks.ToList())
            {
                if (songs.FirstOrDefault(p => track.FullPath == p) == null)
                    Tracks.Remove(track);
            }
        }

        /// <summary>
        /// Runs on a pool thread via Task.Run, so every control access goes through Invoke.
        /// </summary>
        async void PlayTrack(Track track)
        {
            int play = System.Threading.Interlocked.Increment(ref _playNumber);
            _currentTrack = track;

            // The connection is created on the first play, with mount point "/" plus the id from
            // PlayerIdFinder.
            if (icecast == null)
            {
                string playerId = await PlayerIdFinder.GetPlayerIdAsync();
                icecast = new Libshout(Libshout.PROTOCOL.HTTP, "radio.example", 8000, "<icecast-source-password>", Libshout.FORMAT.MP3, true, "GalveTro 1.1", "/" + playerId);
            }

            try
            {
                // First Reader access opens the file; a failure here shows an error and ends this
                // call.
                _currentTrack.Reader.CurrentTime = new TimeSpan();
            }
            catch
            {
                MessageBox.Show("Не удалось запустить трек", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            lb_trackname.Invoke(new MethodInvoker(() =>
            {
                // Strips ".mp3" and keeps 30 characters; a 40-character name shows its first 30
                // plus "...".
                var TrackName = _currentTrack.Name.Replace(".mp3", "").Length<=30?_currentTrack.Name.Replace(".mp3", ""): _currentTrack.Name.Replace(".mp3", "").Substring(0, 30) + "...";
                lb_trackname.Text = TrackName;
            }));

            // Ends once another call changes _currentTrack or raises _playNumber; paused or
            // disconnected, it spins without waiting.
            while (_currentTrack == track && play == _playNumber)
            {
                if (!IsPaused)
                {
                    Mp3Frame frame = null;

                    if (icecast.IsConnected())
                    {
                        // Skips ahead by the delay gathered while paused, added to the millisecond
                        // part of the current position.
                        if (LastDelay != 0)
                        {
                            _currentTrack.Reader.CurrentTime =
                                new TimeSpan(_currentTrack.Reader.CurrentTime.Days,
                                _currentTrack.Reader.CurrentTime.Hours,
                                _currentTrack.Reader.CurrentTime.Minutes,
                                _currentTrack.Reader.CurrentTime.Seconds,
                                _currentTrack.Reader.CurrentTime.Milliseconds + LastDelay);
                            LastDelay = 0;
                        }

                        frame = _currentTrack.Reader.ReadNextFrame();

                        if (frame != null)
                        {
                            icecast.Send(frame.RawData, frame.RawData.Length);

                            // Elapsed share in percent for the 0 to 100 trackBar; 90 s of 180 s
                            // gives 50.
                            int TimePercent = (int)(_currentTrack.Reader.CurrentTime.TotalSeconds / _currentTrack.Reader.TotalTime.TotalSeconds * 100);

                            trackBar1.Invoke(new MethodInvoker(() =>
                            {
                                // Left alone while the user holds the thumb so dragging isn't
                                // overwritten.
                                if (!trackBar1.Capture)
                                    trackBar1.Value = TimePercent;
                            }));

                        }
                        else
                        {
                            // At end of file the reader rewinds; with repeat checked the loop
                            // replays, otherwise NextTrack starts a call that ends this one.
                            _currentTrack.Reader.CurrentTime = new TimeSpan();
                            if(!cb_repeat.Checked)
                                NextTrack();
                        }
                    }
                }
                else
                {
                    LastDelay = icecast.GetDelay();
                }
            }
        }

        private void btn_track_next_Click(object sender, EventArgs e)=> NextTrack();
        private void btn_track_prev_Click(object sender, EventArgs e)=> PrevTrack();

        /// <summary>
        /// If _currentTrack is null or gone, IndexOf gives -1 and CycleIndex returns 0, the first
        /// track.
        /// </summary>
        private void NextTrack()
        {
            if (Tracks.Count == 0)
                return;

            int nextTrackId = CycleIndex(Tracks.IndexOf(_currentTrack), 0, Tracks.Count - 1, false);
            Track nextTrack = Tracks[nextTrackId];

            StreamTask = Task.Run(() => PlayTrack(nextTrack));
        }

        private void PrevTrack()
        {
            if (Tracks.Count == 0)
                return;

            // Going back from the first track, or from -1, wraps to the last index.
            int nextTrackId = CycleIndex(Tracks.IndexOf(_currentTrack), 0, Tracks.Count - 1, true);
            Track nextTrack = Tracks[nextTrackId];

            StreamTask = Task.Run(() => PlayTrack(nextTrack));
        }

        /// <summary>
        /// Steps by one and wraps into min..max; (4, 0, 4) gives 0, and (0, 0, 4, true) gives 4.
        /// </summary>
        public static int CycleIndex(int value, int min, int max, bool reverse = false)
        {
            value += reverse ? -1 : 1;
            if (value > max) value = min;
            if (value < min) value = max;
            return value;
        }

        private void btn_pause_Click(object sender, EventArgs e)
        {
            // Shared with the PlayTrack loop; the play icon shows while paused.
            IsPaused = !IsPaused;
            btn_pause.BackgroundImage = IsPaused ? Properties.Resources.play : Properties.Resources.pause;
        }

        /// <summary>
        /// Fires on press and release; seeks to Value percent of the total, so 25 of 200000 ms
        /// gives 50000 ms.
        /// </summary>
        private void trackBar1_MouseCaptureChanged(object sender, EventArgs e)
        {
            if(_currentTrack!=null)
            {
                var time = TimeSpan.FromMilliseconds(_currentTrack.Reader.TotalTime.TotalMilliseconds / 100 * trackBar1.Value);
                _currentTrack.Reader.CurrentTime = time;
            }
        }

        private void trackListView_MouseUp(object sender, MouseEventArgs e)
        {
            if (trackListView.SelectedItems.Count > 0)
            {
                var selectedItem = trackListView.SelectedItems[0];
                if (selectedItem != null)
                {
                    // Matches the row's first column to Track.Name, the file name, which is unique
                    // within one folder.
                    var track = Tracks.FirstOrDefault(t => t.Name == selectedItem.Text);
                    if (track != null)
                        StreamTask = Task.Run(() => PlayTrack(track));
                }
            }
        }

        private void Main_Load(object sender, EventArgs e)
        {
            JObject JsonOb = JObject.Parse(Program.LauncherSettings);
            // Title uses the version from the same settings JSON the constructor checks.
            this.Text = "GalveTro version: " + (string)JsonOb["SettingsLauncher"]["Version"];
        }
    }

    /// <summary>
    /// One mp3 file: display name, duration measured at scan time, and full path.
    /// </summary>
    public class Track
    {
        public string Name { get; set; }
        public TimeSpan TotalLength { get; set; }

        public string FullPath { get; set; }

        /// <summary>
        /// Opens the file on first access and keeps the reader, so its position carries over
        /// between plays unless rewound.
        /// </summary>
        public Mp3FileReader Reader
        {
            get
            {
                if (_reader == null)
                    _reader = new Mp3FileReader(this.FullPath);

                return _reader;
            }
        }

        private Mp3FileReader _reader;

        public Track(string name, TimeSpan totalTime, string fullpath)
        {
            Name = name;
            TotalLength = totalTime;
            FullPath = fullpath;
        }

    }
}
