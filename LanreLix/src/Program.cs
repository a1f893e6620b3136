/*
 * Downloads the settings JSON into LauncherSettings before any form exists, so it is already
 * stored when Main is built. It then runs Main on this STA thread's message loop.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace LanreLix
{
    static class Program
    {
        public static string LauncherVersion = "1.1";
        public static string LauncherSettings;

        [STAThread]
        static void Main()
        {
            using (var client = new WebClient())
                LauncherSettings = client.DownloadString("https://updates.example/cdn/app/settings.json");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
