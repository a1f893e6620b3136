// Stand-in for the launcher's updater (update.exe on the update server): it only records that it was
// started, as a line in update.log in its working directory.
using System;
using System.IO;

class Updater
{
    static void Main()
    {
        File.AppendAllText("update.log", "update.exe started " + DateTime.Now.ToString("o") + Environment.NewLine);
    }
}
