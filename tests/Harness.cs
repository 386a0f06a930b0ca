/*
 * Gives each test a fresh world. xUnit makes a new instance per test, so the constructor resets
 * PlayerLoop, points Application's paths into a new temp folder, puts the AppData and
 * YooUpdateManager statics back to their starting values and hooks the log. Tests then call
 * StartServer to bring up the server on a loopback port, MakePackage or MakeDefaultPackage to lay
 * out content, and Run to pump frames until a condition holds. Dispose unhooks the log, stops the
 * server and deletes the folder. Parallel runs are turned off because all of this state is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Game.Scripts.Main;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;
using YooAsset;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh world per test: temp folders, the server stand-in on a loopback port, logs kept.</summary>
    public abstract class Harness : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("launcher-test").FullName;
        protected readonly List<string> Logs = new();
        /// <summary>
        /// One port is picked per test instance. The same URL goes to the server and, through the
        /// STUB_SERVER variable, to the code under test.
        /// </summary>
        protected readonly string ServerUrl = $"http://127.0.0.1:{FreePort()}";
        private WebApplication _server;

        protected string Cdn => Path.Combine(Dir, "cdn");
        protected string Data => Path.Combine(Dir, "data");

        protected Harness()
        {
            PlayerLoop.Reset();
            // Every path lands under Dir, so files from one test never reach the next. Platform,
            // version and reachability are set again here because some tests change them.
            Application.persistentDataPath = Path.Combine(Dir, "persistent");
            Application.streamingAssetsPath = Path.Combine(Dir, "StreamingAssets");
            Application.dataPath = Path.Combine(Dir, "project", "Assets");
            Application.platform = RuntimePlatform.Android;
            Application.isEditor = false;
            Application.version = "1.0.0";
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Resources.Folder = Path.Combine(RepoRoot, "src", "Resources");
            Application.logMessageReceived += OnLog;
            Environment.SetEnvironmentVariable("STUB_SERVER", ServerUrl);
            // These statics outlive a test instance, so each one is set back to the value every
            // test expects to start from.
            AppData.ResUrl = AppData.ResVersion = AppData.MinimumAppVersion = null;
            AppData.OpenLog = false;
            YooUpdateManager.mPlayMode = EPlayMode.OfflinePlayMode;
            YooUpdateManager.downloadState = YooUpdateManager.DownloadState.None;
            YooUpdateManager.hotUpdate = true;
        }

        private void OnLog(string condition, string stackTrace, LogType type) => Logs.Add(condition);

        protected static string RepoRoot
        {
            get
            {
                // Walks up from the test binaries until a folder holds src/Resources. The server's
                // settings.json is also read from below that folder.
                var dir = AppContext.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "src", "Resources"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so
            // that the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the servers' stand-in; edit changes its settings first.</summary>
        protected void StartServer(Action<JsonNode> edit = null)
        {
            // A test changes one value through edit, for example s =>
            // s["Common"]["MinimumAppVersion"] = "2.0.0". The edited copy is written into Dir, so
            // the repository file is never changed.
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(RepoRoot, "stubs", "Server", "settings.json")));
            edit?.Invoke(settings);
            var path = Path.Combine(Dir, "settings.json");
            File.WriteAllText(path, settings!.ToJsonString());
            _server = StubServer.Servers.Create(new[] { "--urls", ServerUrl, "--content", Cdn, "--data", Data, "--settings", path });
            // Blocks until the server has started, so requests sent in the next frames reach it.
            Task.Run(() => _server.StartAsync()).Wait();
        }

        protected void StopServer()
        {
            // Does nothing when no server runs, so a test that stops the server and Dispose can
            // both call it.
            if (_server != null) Task.Run(() => _server.StopAsync()).Wait();
            _server = null;
        }

        /// <summary>
        /// PlayerLoop.RunUntil pumps frames and gives false if the condition is still false after
        /// that many seconds, which fails the test.
        /// </summary>
        protected static void Run(Func<bool> condition, double seconds = 20) =>
            Assert.True(PlayerLoop.RunUntil(condition, seconds), "timed out");

        /// <summary>Writes a package as YooAsset lays it out: version, manifest, files.</summary>
        protected static void MakePackage(string folder, string name, string version, Dictionary<string, (string file, byte[] data)> assets)
        {
            Directory.CreateDirectory(folder);
            // Each manifest line is location, file name and byte length, separated by tabs, which
            // is the form ResourcePackage splits on. For the scene the line is
            // Assets/Game/Scenes/Login, Login.unity, 0.
            File.WriteAllText(Path.Combine(folder, name + ".version"), version);
            File.WriteAllLines(Path.Combine(folder, $"{name}_{version}.manifest"),
                assets.Select(a => $"{a.Key}\t{a.Value.file}\t{a.Value.data.Length}"));
            foreach (var a in assets.Values) File.WriteAllBytes(Path.Combine(folder, a.file), a.data);
        }

        /// <summary>The launcher's package: HotUpdate, the AOT metadata assemblies and the Login scene.</summary>
        protected static void MakeDefaultPackage(string folder)
        {
            // The dll entries hold the bytes of real assemblies, taken from the runtime folder and
            // from LitJson's assembly. The Login scene file stays empty because the scene load
            // looks only at its manifest entry and its name.
            var runtime = RuntimeEnvironment.GetRuntimeDirectory();
            const string dlls = "Assets/Game/Resources_moved/HotUpdateDlls/";
            var assets = new Dictionary<string, (string, byte[])>
            {
                [dlls + "HotUpdate"] = ("HotUpdate.dll", File.ReadAllBytes(typeof(LitJson.JsonMapper).Assembly.Location)),
                ["Assets/Game/Scenes/Login"] = ("Login.unity", Array.Empty<byte>()),
            };
            foreach (var name in new[] { "mscorlib", "System", "System.Core" })
                assets[dlls + name] = (name + ".dll", File.ReadAllBytes(Path.Combine(runtime, name + ".dll")));
            MakePackage(folder, "DefaultPackage", "1.0.0", assets);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            StopServer();
            // An IOException, such as one from a file still open, leaves the temp folder behind
            // instead of failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
