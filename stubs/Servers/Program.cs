// The stand-in servers' start: each listens on 127.0.0.1 at the port the settings file gives.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "LanrolinSettings.json");
            var settings = JObject.Parse(File.ReadAllText(settingsPath));
            string data = Path.Combine(AppContext.BaseDirectory, "data");

            var cloud = new CloudServer(data, new Uri((string)settings["CLOUD_API_LINK"]).Port);
            cloud.Start();
            Console.WriteLine($"Cloud API stand-in: {cloud.BaseUrl}api/");

            var runtime = new RuntimeServer((int)settings["RUNTIME_MULTYPLAYER_SERVER_PORT"]);
            runtime.Start();
            Console.WriteLine($"Runtime server stand-in: 127.0.0.1:{runtime.Port}");

            var voice = new VoiceServer(int.Parse(((string)settings["VOICE_SERVICE_LINK"]).Split(':')[1]));
            voice.Start();
            Console.WriteLine($"Voice and text service stand-in: 127.0.0.1:{voice.Port}");

            var catalog = new CatalogServer(data, new Uri((string)settings["CATALOG_API_LINK"]).Port);
            catalog.Start();
            Console.WriteLine($"Catalog API stand-in: {catalog.BaseUrl}api/");

            Console.WriteLine("Servers are running; Ctrl+C stops them.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            cloud.Stop();
            runtime.Stop();
            voice.Stop();
            catalog.Stop();
            return 0;
        }
    }
}
