/*
 * Checks LogComponent, which writes each session's log to a file under persistentDataPath/log,
 * keeps three older files, and zips and uploads them. Also checks Singleton, both when two threads
 * read it and in the MonoBehaviour form on PermissionManager. Every LogComponent test goes through
 * StartLog, which fills AppData's API and socket URLs before the first Instance read. Uploads
 * reach the server only after StartServer and land under Data/uploads.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Game.Scripts.Main;
using Game.Scripts.Main.Component;
using Game.Scripts.Main.Tools;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class LogComponentTests : Harness
    {
        private string LogDir => Path.Combine(Application.persistentDataPath, "log");

        private static LogComponent StartLog()
        {
            AppData.ApiUrls = new() { "https://api.example" };
            AppData.WsUrls = new() { "wss://ws.example" };
            return LogComponent.Instance;
        }

        [Fact]
        public void SessionFileKeepsLinesOnceWithinTheIntervalAndErrorStacks()
        {
            StartLog();
            // The same text logged twice in a row, within the interval, gives one line. The error
            // carries its stack, which names this test method.
            for (var i = 0; i < 2; i++) Debug.Log("same line");
            Debug.LogError("broken");

            var text = File.ReadAllText(Directory.GetFiles(LogDir, "*.log").Single());
            Assert.Single(text.Split('\n'), l => l.EndsWith("Log: same line"));
            Assert.Contains("Error: broken", text);
            Assert.Contains(nameof(SessionFileKeepsLinesOnceWithinTheIntervalAndErrorStacks), text);
        }

        [Fact]
        public void ASecondCopyWritesNothingOnceItIsGone()
        {
            StartLog();
            // A second LogComponent is gone after one frame. Later logs must still land in exactly
            // one file.
            new GameObject("copy").AddComponent<LogComponent>();
            PlayerLoop.Frame();
            Debug.Log("after the copy");
            Assert.Single(Directory.GetFiles(LogDir, "*.log"), f => File.ReadAllText(f).Contains("after the copy"));
        }

        [Fact]
        public void StartKeepsThreeOlderFilesBesideTheNewOne()
        {
            Directory.CreateDirectory(LogDir);
            // Four older files are written 20 ms apart so their times differ. After start the
            // oldest, a.log, is gone, and b, c and d stay beside the new session file: four in
            // all.
            foreach (var name in new[] { "a", "b", "c", "d" })
            {
                File.WriteAllText(Path.Combine(LogDir, name + ".log"), name);
                Thread.Sleep(20);
            }
            StartLog();

            var files = Directory.GetFiles(LogDir, "*.log").Select(Path.GetFileName).ToList();
            Assert.Equal(4, files.Count);
            Assert.DoesNotContain("a.log", files);
        }

        [Fact]
        public void UploadZipFailsWhileRefusedThenSendsEveryLogAndKeepsTheCurrent()
        {
            Directory.CreateDirectory(LogDir);
            var older = Path.Combine(LogDir, "older.log");
            File.WriteAllText(older, "old session");
            var log = StartLog();
            string outcome = null;

            // No server is up, so the upload is refused. Failure is reported, the older log stays
            // and no zip is left in the folder.
            log.StartCoroutine(log.UploadZip("refused.zip", () => outcome = "done", () => outcome = "failed"));
            Run(() => outcome != null);
            Assert.Equal("failed", outcome);
            Assert.True(File.Exists(older));
            Assert.False(File.Exists(Path.Combine(LogDir, "refused.zip")));

            StartServer();
            outcome = null;
            var name = log.GetLogZipName();
            // With the server up, the zip holds the older log and the current one. After upload
            // the older log is deleted, the current one is kept and the local zip is removed.
            log.StartCoroutine(log.UploadZip(name, () => outcome = "done", () => outcome = "failed"));
            Run(() => outcome != null);
            Assert.Equal("done", outcome);
            using var zip = ZipFile.OpenRead(Path.Combine(Data, "uploads", name));
            Assert.Equal(2, zip.Entries.Count);
            Assert.Contains(zip.Entries, e => e.Name == "older.log");
            Assert.False(File.Exists(older));
            Assert.Single(Directory.GetFiles(LogDir, "*.log"));
            Assert.False(File.Exists(Path.Combine(LogDir, name)));
        }
    }

    public class ReadsPermissionManagerOnAwake : MonoBehaviour
    {
        private void Awake() => _ = PermissionManager.Instance;
    }

    public class SingletonTests : Harness
    {
        private class SlowToBuild : Singleton<SlowToBuild>
        {
            /// <summary>
            /// The constructor sleeps 200 ms so that both threads are inside the first Instance
            /// read together. Both must get the same object.
            /// </summary>
            public SlowToBuild() => Thread.Sleep(200);
        }

        [Fact]
        public void TwoThreadsReadingTheFirstInstanceGetOneObject()
        {
            var both = new SlowToBuild[2];
            var threads = new[] { new Thread(() => both[0] = SlowToBuild.Instance), new Thread(() => both[1] = SlowToBuild.Instance) };
            foreach (var thread in threads) thread.Start();
            foreach (var thread in threads) thread.Join();
            Assert.Same(both[0], both[1]);
        }

        [Fact]
        public void OneFoundInTheSceneBeforeItsAwakeStays()
        {
            Resources.Folder = Dir;
            // The prefab lists a component that reads PermissionManager.Instance in its Awake
            // ahead of PermissionManager itself. Instance is therefore read before the scene's
            // copy has run its Awake, and the scene object must still survive and be the instance.
            File.WriteAllText(Path.Combine(Dir, "scene.prefab"), @"{""name"": ""scene"", ""components"": [
                {""type"": ""Tests.ReadsPermissionManagerOnAwake""}, {""type"": ""Game.Scripts.Main.PermissionManager""}]}");
            var scene = Object.Instantiate(Resources.Load<GameObject>("scene"), null);
            PlayerLoop.Frame();
            Assert.True(scene);
            Assert.Same(scene.GetComponent<PermissionManager>(), PermissionManager.Instance);
        }

        [Fact]
        public void InstanceMakesAHiddenOneOrTakesTheScenesAndASecondCopyGoes()
        {
            // With none in the scene, Instance makes one on an object flagged HideAndDontSave.
            var hidden = PermissionManager.Instance;
            Assert.Equal(HideFlags.HideAndDontSave, hidden.gameObject.hideFlags);

            // After a reset, one made in the scene becomes Instance. A second copy loses its
            // GameObject after a frame, and the first one stays.
            PlayerLoop.Reset();
            var first = new GameObject("first").AddComponent<PermissionManager>();
            Assert.Same(first, PermissionManager.Instance);
            var second = new GameObject("second").AddComponent<PermissionManager>();
            PlayerLoop.Frame();

            Assert.False(second.gameObject);
            Assert.True(first);
            Assert.Same(first, PermissionManager.Instance);
        }
    }
}
