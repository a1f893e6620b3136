/*
 * Wraps one native libshout stream handle for sending audio to a streaming server. Each instance
 * initializes the library and gets a handle from shout_new, and every method passes that handle to
 * a P/Invoke entry point in libshout-3.dll. The Set methods store connection settings on the
 * handle, and Open then connects using them. Send or Sendraw push data and then pause through
 * shout_sync, while SetMeta updates stream metadata. Close disconnects and frees the handle, after
 * which the instance must not be used.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace icecastSource
{
    public class Libshout
    {
        /// <summary>
        /// Each value is cast to int and passed to shout_set_format unchanged, so every number must
        /// equal the library's own format constant. GetFormat returns the raw int, not this enum.
        /// </summary>
        public enum FORMAT { OGG = 0, MP3 = 1, WEBM = 2 };
        /// <summary>
        /// Each value is cast to int for shout_set_protocol, so the numbers must match the
        /// library's protocol constants.
        /// </summary>
        public enum PROTOCOL { HTTP = 0, XAUDIOCAST = 1, ICY = 2 };
        /// <summary>
        /// Mirrors the library's integer result codes. Only CONNECTED is read here, by IsConnected;
        /// every other check in this class just tests for a non-zero result.
        /// </summary>
        private enum SHOUTERR { SUCCESS = 0, INSANE = -1, NOCONNECT = -2, NOLOGIN = -3, SOCKET = -4, MALLOC = -5, METADATA = -6, CONNECTED = -7, UNCONNECTED = -8, UNSUPPORTED = -9 };
        /// <summary>
        /// Native handle, set once in each constructor and passed to every native call. It stays
        /// valid until Close frees it, and nothing clears it afterward.
        /// </summary>
        private readonly IntPtr _instance;
        /// <summary>
        /// Audio info keys for SetInfo and GetInfo. Values also travel as strings, for example
        /// SetInfo(INFO_BITRATE, "128").
        /// </summary>
        public const string INFO_BITRATE = "bitrate";
        public const string INFO_SAMPLERATE = "samplerate";
        public const string INFO_CHANNELS = "channels";
        public const string INFO_QUALITY = "quality";
        /// <summary>
        /// Leaves the handle unconfigured and unconnected. Callers set host, port, password, mount
        /// and format before calling Open.
        /// </summary>
        public Libshout()
        {
            // Global library initialization runs before the handle is created, and it runs again
            // for each new instance.
            shout_init();
            _instance = shout_new();
        }

        /// <summary>
        /// Applies every setting in turn and then connects, so the object is ready to send once
        /// construction returns. A failing setter or Open throws IOException out of the
        /// constructor. The mount defaults to "/live".
        /// </summary>
        public Libshout(PROTOCOL protocol, string host, int port, string password, FORMAT format, bool setpublic, string name, string mount = "/live")
        {
            shout_init();
            _instance = shout_new();
            // The settings must come first because Open connects with whatever the handle holds at
            // that moment.
            SetProtocol((int)protocol);
            SetHost(host);
            SetPort(port);
            SetPassword(password);
            SetFormat((int)format);
            SetPublic(setpublic);
            SetName(name);
            SetMount(mount);
            // Called last. It throws IOException with the library's error text when shout_open
            // returns anything but 0.
            Open();
        }

        #region "shout_functions"
        /// <summary>
        /// All imports use Cdecl to match the native calling convention. String parameters are
        /// marshalled as temporary ANSI copies that exist only for the duration of the call.
        /// </summary>
        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void shout_init();

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void shout_shutdown();

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_version(int major, int minor, int patch);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_new();

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void shout_free(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern IntPtr shout_get_error(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int shout_get_errno(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_connected(IntPtr instance);

        /// <summary>
        /// Takes a raw pointer instead of a string, so SetHost must build the terminated buffer
        /// itself and free it afterward.
        /// </summary>
        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_host(IntPtr instance, IntPtr host);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_host(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_port(IntPtr instance, int port);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_port(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_password(IntPtr instance, string password);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_password(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_mount(IntPtr instance, string mount);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_mount(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_name(IntPtr instance, string name);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_name(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_url(IntPtr instance, string url);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_url(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_genre(IntPtr instance, string genre);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_genre(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_user(IntPtr instance, string username);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_user(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_agent(IntPtr instance, string agent);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_agent(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_description(IntPtr instance, string description);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_description(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_dumpfile(IntPtr instance, string dumpfile);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_dumpfile(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_audio_info(IntPtr instance, string key, string value);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_get_audio_info(IntPtr instance, string key);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_public(IntPtr instance, int isPublic);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_public(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_format(IntPtr instance, int format);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_format(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_protocol(IntPtr instance, int protocol);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_protocol(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_nonblocking(IntPtr instance, int isNonBlocking);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_get_nonblocking(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_open(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_close(IntPtr instance);

        /// <summary>
        /// The managed array is handed to native code for the call. The length tells the library
        /// how many leading bytes to read, so it must not exceed data.Length.
        /// </summary>
        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_send(IntPtr instance, byte[] data, int length);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_send_raw(IntPtr instance, byte[] data, int length);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_queuelen(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void shout_sync(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_delay(IntPtr instance);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr shout_metadata_new();

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_set_metadata(IntPtr instance, IntPtr instanceMeta);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int shout_metadata_add(IntPtr instanceMeta, string key, string value);

        [DllImport("libshout-3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void shout_metadata_free(IntPtr instanceMeta);
        #endregion

        /// <summary>
        /// Allocates an unmanaged copy through StringToHGlobalAuto. The caller owns that memory and
        /// must release it with Marshal.FreeHGlobal.
        /// </summary>
        private IntPtr StrToPtr(string msg)
        {
            return Marshal.StringToHGlobalAuto(msg);
        }

        /// <summary>
        /// Copies a library-owned ANSI string into a managed string; the native memory is only
        /// read, never freed. A zero pointer yields null, so a getter returns null whenever the
        /// library hands back no string.
        /// </summary>
        private string PtrToStr(IntPtr intr)
        {
            return Marshal.PtrToStringAnsi(intr);
        }

        public void Open()
        {
            // Any non-zero result counts as failure. The message is taken from the handle's most
            // recent error.
            if (shout_open(_instance) != 0) { throw new IOException(GetError()); }
        }

        /// <summary>
        /// The handle is released even when the close fails, for example on a handle that never
        /// connected. After that, no call on this instance may be made, because it would pass a
        /// freed handle.
        /// </summary>
        public void Close()
        {
            // The close result is discarded so that shout_free runs in every case.
            shout_close(_instance);
            shout_free(_instance);
        }

        public static string GetVersion()
        {
            // The returned pointer refers to library memory and is only read, never freed.
            return Marshal.PtrToStringAnsi(shout_version(0, 0, 0));
        }

        /// <summary>
        /// Builds a NUL-terminated ASCII copy in unmanaged memory, passes the pointer and frees the
        /// copy, since the library keeps its own. ASCII
        /// encoding turns characters outside 0-127 into '?', so a non-ASCII host name reaches the
        /// library altered. A null host throws from GetBytes before any native call.
        /// </summary>
        public void SetHost(string host)
        {
            Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(host);
            Byte[] newBytes = new Byte[bytes.Length + 1];
            Array.Copy(bytes, newBytes, bytes.Length);
            newBytes[newBytes.Length - 1] = 0; // NULL terminated byte array
            // The buffer length includes the terminating zero. For example, "localhost" gives 9
            // bytes plus 1, for a buffer of 10.
            IntPtr ptr = Marshal.AllocHGlobal(newBytes.Length);
            Marshal.Copy(newBytes, 0, ptr, newBytes.Length);
            int result = shout_set_host(_instance, ptr);
            // Freed before the result check, so the buffer is released even when the native call
            // fails.
            Marshal.FreeHGlobal(ptr);
            if (result != 0) { throw new IOException(GetError()); }
        }

        public string GetError()
        {
            // Reads the text for the handle's most recent error. The setters call this right after
            // a failing native call, so the message describes that failure.
            return Marshal.PtrToStringAnsi(shout_get_error(_instance));
        }

        public string GetHost()
        {
            return PtrToStr(shout_get_host(_instance));
        }

        public void SetProtocol(int protocol)
        {
            // Takes a raw int. The constructor passes (int)PROTOCOL, but any value reaches the
            // library, and one that produces a non-zero result becomes an IOException.
            if (shout_set_protocol(_instance, protocol) != 0) { throw new IOException(GetError()); }
        }

        public int GetProtocol()
        {
            return shout_get_protocol(_instance);
        }

        public void SetPort(int port)
        {
            if (shout_set_port(_instance, port) != 0) { throw new IOException(GetError()); }
        }

        public int GetPort()
        {
            return shout_get_port(_instance);
        }

        public void SetPassword(string password)
        {
            // The password is copied as ANSI only for the duration of the native call; the library
            // holds the value from then on.
            if (shout_set_password(_instance, password) != 0) { throw new IOException(GetError()); }
        }

        public string GetPassword()
        {
            return PtrToStr(shout_get_password(_instance));
        }

        public void SetMount(string mount)
        {
            if (shout_set_mount(_instance, mount) != 0) { throw new IOException(GetError()); }
        }

        public string GetMount()
        {
            return PtrToStr(shout_get_mount(_instance));
        }

        public void SetFormat(int format)
        {
            if (shout_set_format(_instance, format) != 0) { throw new IOException(GetError()); }
        }

        public int GetFormat()
        {
            return shout_get_format(_instance);
        }

        public void Send(byte[] data, int length)
        {
            // shout_sync runs only after a successful send. On failure the exception skips the
            // pause.
            if (shout_send(_instance, data, length) != 0) { throw new IOException(GetError()); }
            // Paces the caller to the stream's playback rate, so calling Send in a tight loop does
            // not push data faster than it plays.
            shout_sync(_instance);
        }

        public void Sendraw(byte[] data, int length)
        {
            // Bytes go out as they are, without the format handling that shout_send applies, and
            // the same pacing as Send follows.
            shout_send_raw(_instance, data, length);
            shout_sync(_instance);
        }

        public void SetName(string name)
        {
            if (shout_set_name(_instance, name) != 0) { throw new IOException(GetError()); }
        }

        public string GetName()
        {
            return PtrToStr(shout_get_name(_instance));
        }

        public void SetUrl(string url)
        {
            if (shout_set_url(_instance, url) != 0) { throw new IOException(GetError()); }
        }

        public string GetUrl()
        {
            return PtrToStr(shout_get_url(_instance));
        }

        public void SetGenre(string genre)
        {
            if (shout_set_genre(_instance, genre) != 0) { throw new IOException(GetError()); }
        }

        public string GetGenre()
        {
            return PtrToStr(shout_get_genre(_instance));
        }

        public void SetUser(string username)
        {
            if (shout_set_user(_instance, username) != 0) { throw new IOException(GetError()); }
        }

        public string GetUser()
        {
            return PtrToStr(shout_get_user(_instance));
        }

        public void SetAgent(string agent)
        {
            if (shout_set_agent(_instance, agent) != 0) { throw new IOException(GetError()); }
        }

        public string GetAgent()
        {
            return PtrToStr(shout_get_agent(_instance));
        }

        public void SetDescription(string description)
        {
            if (shout_set_description(_instance, description) != 0) { throw new IOException(GetError()); }
        }

        public string GetDescription()
        {
            return PtrToStr(shout_get_description(_instance));
        }

        public void SetDumpfile(string dumpfile)
        {
            if (shout_set_dumpfile(_instance, dumpfile) != 0) { throw new IOException(GetError()); }
        }

        public string GetDumpfile()
        {
            return PtrToStr(shout_get_dumpfile(_instance));
        }

        public void SetInfo(string key, string value)
        {
            if (shout_set_audio_info(_instance, key, value) != 0) { throw new IOException(GetError()); }
        }

        public string GetInfo(string key)
        {
            // Goes through PtrToStr, so an unknown key that returns a zero pointer gives null
            // rather than an empty string.
            return PtrToStr(shout_get_audio_info(_instance, key));
        }

        /// <summary>
        /// Builds a fresh metadata set that holds only this one key and value. Pairs from earlier
        /// calls are not carried over into the set sent now.
        /// </summary>
        public void SetMeta(string key, string value)
        {
            IntPtr instanceMeta = shout_metadata_new();
            // On failure the metadata object is freed before throwing. The message is read from
            // the stream handle, not from the metadata object.
            if (shout_metadata_add(instanceMeta, key, value) != 0) { shout_metadata_free(instanceMeta); throw new IOException(GetError()); }
            int result = shout_set_metadata(_instance, instanceMeta);
            // Freed straight after use, whether or not the update succeeded, because the result is
            // checked only after the free.
            shout_metadata_free(instanceMeta);
            if (result != 0) { throw new IOException(GetError()); }
        }

        public bool IsConnected()
        {
            // Reports connected only when the library returns -7 (CONNECTED). Any other value,
            // including 0, reads as false.
            return shout_get_connected(_instance) == (int)SHOUTERR.CONNECTED;
        }

        public void SetPublic(bool isPublic)
        {
            // The bool is mapped to 1 or 0 for the native int flag.
            if (shout_set_public(_instance, isPublic ? 1 : 0) != 0) { throw new IOException(GetError()); }
        }

        public bool IsPublic()
        {
            // Only the value 1 counts as public; any other number the library returns gives false.
            return shout_get_public(_instance) == 1;
        }

        public void SetNonBlocking(bool isNonBlocking)
        {
            // Uses the same 1 or 0 mapping as SetPublic.
            if (shout_set_nonblocking(_instance, isNonBlocking ? 1 : 0) != 0) { throw new IOException(GetError()); }
        }

        /// <summary>
        /// Only a returned 1 means non-blocking; any other value gives false.
        /// </summary>
        public bool IsNonBlocking() { return shout_get_nonblocking(_instance) == 1; }
        /// <summary>
        /// No error check is made; the native int is returned unchanged.
        /// </summary>
        public int GetQueueLen() { return shout_queuelen(_instance); }
        /// <summary>
        /// Returns the raw value from shout_delay without checking it.
        /// </summary>
        public int GetDelay() { return shout_delay(_instance); }
        /// <summary>
        /// Performs the same pause that Send and Sendraw apply after each write, for callers that
        /// pace their sends separately.
        /// </summary>
        public void Sync() { shout_sync(_instance); }
    }
}
