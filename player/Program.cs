/*
 * Runs the player as a console program. It picks the build and the data folder from the arguments,
 * registers the scenes, loads scene 0 and steps the host about 60 times a second. A background
 * thread queues lines read from standard input. The main loop takes at most one line per frame,
 * handles quit, wait, screen and choose itself, and passes anything else to TypedInput.Execute.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace LanrolinPlayer
{
    /// <summary>The player: registers the scenes, loads the first, steps frames and reads the user's typed lines.</summary>
    public static class Program
    {
        /// <summary>What an installed player finds beside its folder: the user settings with their defaults.</summary>
        public static void Install(string data)
        {
            string settings = Path.Combine(data, "settings.json");
            // The default settings are copied only when none exist, so a user's edited file is
            // kept.
            if (!File.Exists(settings)) File.Copy(Path.Combine(AppContext.BaseDirectory, "settings.json"), settings);
        }

        public static void Main(string[] args)
        {
            bool catalog = args.Length > 0 && args[0] == "catalog";
            int dataArg = Array.IndexOf(args, "--data");
            // A --data with no value after it falls back to catalog-data or data beside the
            // executable.
            string data = dataArg >= 0 && dataArg + 1 < args.Length ? args[dataArg + 1] : Path.Combine(AppContext.BaseDirectory, catalog ? "catalog-data" : "data");

            Host.Initialize(data);
            Install(data);
            Scenes.Register(catalog);
            VivoxUnity.VoiceService.Address = LanrolinApplication.VOICE_SERVICE_LINK;
            bool running = true;
            Host.QuitAction = () => running = false;
            SceneManager.LoadScene(0);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
            }) { IsBackground = true }.Start();

            double waitUntil = 0;
            while (running)
            {
                Host.Step();
                Thread.Sleep(1000 / 60);
                // During a wait, frames keep stepping but no line is taken.
                if (UnityEngine.Time.realtimeSinceStartup < waitUntil || !lines.TryTake(out string typed)) continue;
                // Strips a trailing comment set off by spaces: "wait 2 # pause" becomes "wait 2".
                string command = System.Text.RegularExpressions.Regex.Replace(typed, @"\s+#\s.*$", "").Trim();
                if (command.Length == 0 || command.StartsWith("#")) continue;
                // In "wait 2.5" the text after "wait" is " 2.5", which NumberStyles.Float parses
                // despite the leading space. A bare "wait" fails to parse and falls through to
                // TypedInput.
                if (command == "quit") UnityEngine.Application.Quit();
                else if (command.StartsWith("wait") && double.TryParse(command.Substring(4), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds))
                    waitUntil = UnityEngine.Time.realtimeSinceStartup + seconds;
                else if (command == "screen") Console.Write(TypedInput.Screen());
                else if (command.StartsWith("choose ")) Host.FileDialogPaths = new[] { command.Substring(7).Trim() };
                else Console.WriteLine(TypedInput.Execute(command));
            }
            Environment.Exit(0);
        }
    }
}
