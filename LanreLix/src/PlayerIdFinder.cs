/*
 * Gives each install a lasting identifier. The first call writes a new GUID as 32 hex digits to
 * player.id in Main.currentDirectory, and every call returns that file's text, trimmed.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace LanreLix
{
    public static class PlayerIdFinder
    {
        public static async Task<string> GetPlayerIdAsync()
        {
            string idPath = Path.Combine(Main.currentDirectory, "player.id");

            if (!File.Exists(idPath))
                using (var writer = new StreamWriter(idPath))
                    await writer.WriteAsync(Guid.NewGuid().ToString("N"));

            using (var reader = new StreamReader(idPath))
                return (await reader.ReadToEndAsync()).Trim();
        }
    }
}
