using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanrolinPlayer;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The player as a user starts it, against the stand-in servers on free ports: one engine per test run, driven on its
/// own frame thread. Tests type lines, wait for what comes back, and read the screen.
/// </summary>
public static class PlayerSession
{
    /// <summary>
    /// All engine work runs from this queue on the frame thread, one item at a time.
    /// </summary>
    static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
    /// <summary>
    /// The servers and the engine start once, on the first On call of the run.
    /// </summary>
    static readonly Lazy<bool> _started = new Lazy<bool>(Start);
    static Thread _frameThread;

    public static CloudServer Cloud { get; private set; }
    public static RuntimeServer Runtime { get; private set; }
    public static VoiceServer Voice { get; private set; }
    public static CatalogServer Catalog { get; private set; }
    public static int RuntimePort { get; private set; }

    static bool Start()
    {
        string data = Path.Combine(AppContext.BaseDirectory, "data");
        Cloud = new CloudServer(data, FreePort());
        Cloud.Start();
        // The port is kept so that RestartRuntime binds the same one the player's settings name.
        RuntimePort = FreePort();
        Runtime = new RuntimeServer(RuntimePort);
        Runtime.Start();
        Catalog = new CatalogServer(data, FreePort());
        Catalog.Start();
        Voice = new VoiceServer(FreePort());
        Voice.Start();
        // The doubled braces are literal braces in the interpolated JSON. The player reads this
        // text as its LanrolinSettings resource.
        string settings = $"{{\"CLOUD_API_LINK\":\"{Cloud.BaseUrl}api/\",\"RUNTIME_MULTYPLAYER_SERVER_IP\":\"127.0.0.1\"," +
                          $"\"RUNTIME_MULTYPLAYER_SERVER_PORT\":{RuntimePort},\"VOICE_SERVICE_LINK\":\"127.0.0.1:{Voice.Port}\"," +
                          $"\"CATALOG_API_LINK\":\"{Catalog.BaseUrl}api/\",\"EXHIBITION_BUNDLES_CATALOGS_LINK\":\"{Cloud.BaseUrl}bundles/catalogs.txt\"}}";

        var ready = new ManualResetEventSlim();
        _frameThread = new Thread(() =>
        {
            // A fresh folder per run keeps saved settings and caches from earlier runs out.
            string folder = Path.Combine(Path.GetTempPath(), "lanrolin-tests-" + Guid.NewGuid().ToString("N"));
            Host.Initialize(folder);
            LanrolinPlayer.Program.Install(folder);
            // Only warnings and errors reach the console.
            Host.Log = (type, message) => { if (type != LogType.Log) Console.WriteLine($"[{type}] {message}"); };
            Host.QuitAction = () => Quitted = true;
            Host.RegisterResource("LanrolinSettings", () => new TextAsset(settings));
            VivoxUnity.VoiceService.Address = $"127.0.0.1:{Voice.Port}";
            ready.Set();
            // This loop never ends. Because the thread is a background thread, it does not keep
            // the process alive.
            foreach (Action work in _work.GetConsumingEnumerable()) work();
        }) { IsBackground = true, Name = "frame thread" };
        _frameThread.Start();
        // No test code runs before the host is set up and the resources are registered.
        ready.Wait();
        return true;
    }

    public static bool Quitted { get; private set; }

    public static void RestartRuntime()
    {
        Runtime = new RuntimeServer(RuntimePort);
        Runtime.Start();
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free port. The listener is stopped so a server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Runs the function on the frame thread, as the player's own code runs.</summary>
    public static T On<T>(Func<T> function)
    {
        _ = _started.Value;
        // A call made on the frame thread runs directly. Queuing it would leave the thread waiting
        // on itself.
        if (Thread.CurrentThread == _frameThread) return function();
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        _work.Add(() =>
        {
            try { result = function(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        done.Wait();
        // The original exception is kept as the inner exception, so the test thread sees the frame
        // thread's error.
        if (error != null) throw new Exception(error.Message, error);
        return result;
    }

    /// <summary>Starts the program's task on the frame thread and lets frames run until it ends.</summary>
    public static T Await<T>(Func<System.Threading.Tasks.Task<T>> start, double seconds = 10) => On(() =>
    {
        var task = start();
        // The program's tasks go on only as frames run, so frames run until the task completes or
        // the seconds pass.
        Host.RunUntil(() => task.IsCompleted, seconds);
        return task.Result;
    });

    /// <summary>The first scene again, as at the player's start.</summary>
    public static void Restart() => On(() =>
    {
        EndLastRun();
        return LoadFirstScene(catalog: false);
    });

    /// <summary>A new start: what the last test left (connections, the voice login, the kept objects) goes, as with the player's process.</summary>
    static void EndLastRun()
    {
        // a player that quitted ran out its last frames (a disconnect's alert waits 4 s before leaving)
        if (Quitted) Host.Run(4.5);
        foreach (var exhibition in Object.FindObjectsOfType<ExhibitionBehaviour>())
        {
            // Disconnecting before destroying lets the runtime server see the visitor leave.
            exhibition.Multiplayer.Disconnect();
            Object.DestroyImmediate(exhibition.gameObject);
        }
        if (LanrolinApplication.Instance != null)
        {
            // The voice logout gets up to 5 s of frames to finish before its object is destroyed.
            var logout = LanrolinApplication.Instance.CommunicationProvider.Uninitialize();
            Host.RunUntil(() => logout.IsCompleted, 5);
            Object.DestroyImmediate(LanrolinApplication.Instance.gameObject);
        }
        Quitted = false;
    }

    /// <summary>The first scene of a build (the exhibition client's, or the catalog app's), as its player loads it.</summary>
    static bool LoadFirstScene(bool catalog)
    {
        // Which build's scenes take index 0 depends on what is registered after the clear.
        Host.ClearScenes();
        Scenes.Register(catalog);
        SceneManager.LoadScene(0);
        // Frames run 0.2 s so the scene loads. The false result only gives On a value.
        return Host.RunUntil(() => false, 0.2);
    }

    /// <summary>The catalog app started (its own build); with fresh, as at its first start on this machine.</summary>
    public static void StartCatalog(bool fresh) => On(() =>
    {
        EndLastRun();
        if (fresh)
        {
            // global:: is needed because this class's Catalog property hides the Catalog type.
            global::Catalog.ClearCache();
            PlayerPrefs.DeleteKey("CatalogLanguage");
        }
        return LoadFirstScene(catalog: true);
    });

    public static void RestartCloud()
    {
        // The same port is reused, so the settings the player already read stay valid.
        Cloud = new CloudServer(Path.Combine(AppContext.BaseDirectory, "data"), Cloud.Port);
        Cloud.Start();
    }

    public static void RestartCatalogServer()
    {
        Catalog = new CatalogServer(Path.Combine(AppContext.BaseDirectory, "data"), Catalog.Port);
        Catalog.Start();
    }

    /// <summary>A typed line, as the user types it; fails the test when the player does not understand it.</summary>
    public static string Type(string line)
    {
        string answer = On(() => TypedInput.Execute(line));
        // The player answers a line it does not understand with a line that starts with "!".
        Assert.False(answer.StartsWith("!"), answer);
        return answer;
    }

    public static string Screen() => On(TypedInput.Screen);

    /// <summary>Lets frames run until the condition holds (the test fails when it does not in time).</summary>
    public static void WaitFor(Func<bool> condition, double seconds = 15, string what = "the condition")
    {
        Assert.True(On(() => Host.RunUntil(condition, seconds)), $"{what} did not happen within {seconds} s");
    }

    /// <summary>The typed <c>wait</c>: frames run for that long.</summary>
    public static void Wait(double seconds) => On(() => { Host.Run(seconds); return true; });

    public static void WaitForScreen(string text, double seconds = 15)
    {
        bool shown = On(() => Host.RunUntil(() => TypedInput.Screen().Contains(text), seconds));
        Assert.True(shown, $"'{text}' was not on the screen within {seconds} s; the screen:\n{Screen()}");
    }

    /// <summary>
    /// Returns null when there are fewer objects than index.
    /// </summary>
    public static T Find<T>(int index = 0) where T : Component => On(() => TypedInput.Find(typeof(T)).Cast<T>().ElementAtOrDefault(index));

    /// <summary>Logs in and enters the exhibition of that card, waiting until the visitor stands in it.</summary>
    public static ExhibitionBehaviour Enter(string login, string password, int card = 0, Action beforeEntering = null)
    {
        LogIn(login, password);
        // The card appears only after the login succeeds and the exhibitions are listed.
        WaitForScreen($"ExhibitionView[{card}] _nameField");
        beforeEntering?.Invoke();
        Type($"ExhibitionView[{card}].OnEnterClick");
        // The exhibition counts as entered once the visitor exists and the loading window has
        // closed.
        WaitFor(() => ExhibitionBehaviour.Instance != null && ExhibitionBehaviour.Instance.LocalVisitor != null
                      && !ExhibitionBehaviour.Instance.UI.Get<ExhibitionLoadingWindow>("_exhibitionLoadingWindow").IsOpened, 30, "entering the exhibition");
        Wait(1.5);
        return On(() => ExhibitionBehaviour.Instance);
    }

    /// <summary>A peer joining the exhibition; returns once its visitor stands in the player's scene.</summary>
    public static Peer Meet(ExhibitionBehaviour exhibition, string first = "Vera", string last = "Sokolova")
    {
        // A peer always joins exhibition "1".
        var peer = new Peer(RuntimePort).Join("1", Peer.Profile(first, last, Cloud.BaseUrl + "avatars/man2.glb"));
        WaitFor(() => exhibition.GetVisitorByNetworkId(peer.Id) != null, 15, "the peer's visitor appearing");
        return peer;
    }

    /// <summary>Which of the screen's objects of its type the component is (the i of a typed line).</summary>
    public static int IndexOf<T>(T component) where T : Component =>
        On(() => TypedInput.Find(typeof(T)).ToList().IndexOf(component));

    public static void LogIn(string login, string password)
    {
        // Every login starts again from the first scene, so no state from an earlier test carries
        // over.
        Restart();
        Type($"AuthorizationWindow[0]._loginInput {login}");
        Type($"AuthorizationWindow[0]._passwordInput {password}");
        Type("AuthorizationWindow[0].OnSubmitClick");
    }
}
