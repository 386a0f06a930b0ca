using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Game.Scripts.Main;
using Game.Scripts.Main.Component;
using UnityEngine;
using Xunit;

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
            for (var i = 0; i < 2; i++) Debug.Log("same line");
            Debug.LogError("broken");

            var text = File.ReadAllText(Directory.GetFiles(LogDir, "*.log").Single());
            Assert.Single(text.Split('\n'), l => l.EndsWith("Log: same line"));
            Assert.Contains("Error: broken", text);
            Assert.Contains(nameof(SessionFileKeepsLinesOnceWithinTheIntervalAndErrorStacks), text);
        }

        [Fact]
        public void StartKeepsThreeOlderFilesBesideTheNewOne()
        {
            Directory.CreateDirectory(LogDir);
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

            log.StartCoroutine(log.UploadZip("refused.zip", () => outcome = "done", () => outcome = "failed"));
            Run(() => outcome != null);
            Assert.Equal("failed", outcome);
            Assert.True(File.Exists(older));
            Assert.False(File.Exists(Path.Combine(LogDir, "refused.zip")));

            StartServer();
            outcome = null;
            var name = log.GetLogZipName();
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

    public class SingletonTests : Harness
    {
        [Fact]
        public void InstanceMakesAHiddenOneOrTakesTheScenesAndASecondCopyGoes()
        {
            var hidden = PermissionManager.Instance;
            Assert.Equal(HideFlags.HideAndDontSave, hidden.gameObject.hideFlags);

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
