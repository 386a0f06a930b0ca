/*
 * Drives the YooAsset update flow of YooUpdateManager and LoadHotUpdate against package folders
 * that the harness serves from Cdn or from streaming assets. Tests set the manager's static fields
 * (play mode, download type, package name, AppData URL and versions), run the Init coroutine on a
 * throwaway MonoBehaviour, and poll with Run until a state is reached. The state is static, so a
 * second Init in the same test reuses whatever the first one left behind. Checks cover download
 * counts, cache contents, registered packages, UI text and the download tips dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Example;
using Game.Scripts.Main;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using YooAsset;

namespace Tests
{
    public class ResourceUpdateTests : Harness
    {
        private Slider _slider;
        private TextMeshProUGUI _text;

        /// <summary>
        /// The Android package folder ends in the resource version: with ResVersion "1.0.0" from
        /// UseServer, it is Cdn/AIEducation/Android/1.0.0.
        /// </summary>
        private string CdnPackage => Path.Combine(Cdn, "AIEducation", "Android", "1.0.0");

        /// <summary>Runs YooUpdateManager.Init as LoadHotUpdate does, with a slider bound.</summary>
        private void Init(YooUpdateManager.DownloadType type, string packageName = "")
        {
            // The UI is created only once per test, so a repeated Init reports progress to the
            // same slider and text.
            _slider ??= new GameObject("sp_slider").AddComponent<Slider>();
            _text ??= new GameObject("tx_slider").AddComponent<TextMeshProUGUI>();
            YooUpdateManager.downloadType = type;
            YooUpdateManager.packageName = packageName;
            YooUpdateManager.OnSetSlider(_text, _slider);
            // Init is a coroutine, so it needs a MonoBehaviour host, and the test waits until the
            // download state reaches DownloadEnd.
            new GameObject("runner").AddComponent<MonoBehaviour>().StartCoroutine(YooUpdateManager.Init(true));
            Run(() => YooUpdateManager.downloadState == YooUpdateManager.DownloadState.DownloadEnd);
        }

        private void UseServer(EPlayMode mode)
        {
            StartServer();
            YooUpdateManager.mPlayMode = mode;
            // Each server-based test uses the same base URL and version 1.0.0, which is why the
            // CDN folders are built under that version.
            AppData.ResUrl = "https://cdn.launcher-service.example";
            AppData.ResVersion = "1.0.0";
        }

        [Fact]
        public void OfflineUpdateLoadsHotUpdateStoresConsentAndOpensLogin()
        {
            // The package is built only into streaming assets and the network is marked
            // unreachable, so the whole launch up to the Login scene must succeed from built-in
            // files.
            Application.internetReachability = NetworkReachability.NotReachable;
            MakeDefaultPackage(Path.Combine(Application.streamingAssetsPath, "yoo", "DefaultPackage"));
            AppData.ResUrl = "https://cdn.launcher-service.example";
            var scene = LaunchScene.Build();
            scene.LoadHotUpdate.OnStartOnInitUpdate();
            Run(() => SceneManager.GetActiveScene().name == "Login");
            PlayerLoop.Frame();

            // The loaded hot-update assembly is kept in a private static field, so reflection
            // reads it; its name is expected to be LitJSON.
            var hotUpdate = (Assembly)typeof(LoadHotUpdate).GetField("_hotUpdateAss", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
            Assert.Equal("LitJSON", hotUpdate!.GetName().Name);
            // Consent is stored as 1 under the product name plus "Pricacy".
            Assert.Equal(1, PlayerPrefs.GetInt(Application.productName + "Pricacy"));
            Assert.False(scene.GameLaunch);
            Assert.Contains(Logs, l => l == "LoadMetadataForAOTAssembly:System.Core. mode:SuperSet ret:OK");
        }

        [Fact]
        public void HostUpdateDownloadsIntoTheCacheOnceAndDropsUnlistedFiles()
        {
            MakeDefaultPackage(CdnPackage);
            var cache = Path.Combine(Application.persistentDataPath, "yoo", "DefaultPackage");
            Directory.CreateDirectory(cache);
            // This cache file is not listed in the package, so a host update is expected to delete
            // it.
            File.WriteAllText(Path.Combine(cache, "stale.bundle"), "old");
            UseServer(EPlayMode.HostPlayMode);

            Init(YooUpdateManager.DownloadType.DefaultPackage);
            // The first update downloads all five package files and fills the slider to 1.
            Assert.Equal(5, YooUpdateManager.downloader.TotalDownloadCount);
            Assert.Equal(1, _slider.value);
            Assert.True(File.Exists(Path.Combine(cache, "HotUpdate.dll")));
            Assert.False(File.Exists(Path.Combine(cache, "stale.bundle")));

            Init(YooUpdateManager.DownloadType.DefaultPackage);
            // The second Init finds the cache complete, so nothing is downloaded.
            Assert.Equal(0, YooUpdateManager.downloader.TotalDownloadCount);
            Assert.NotNull(YooUpdateManager.MainPackage);
        }

        private static byte[] Load(string location)
        {
            // Uses whichever MainPackage the last Init set up and waits until the asset has
            // loaded.
            var handle = YooUpdateManager.MainPackage.LoadAssetAsync<TextAsset>(location);
            Run(() => handle.IsDone);
            return ((TextAsset)handle.AssetObject).bytes;
        }

        [Fact]
        public void EditorModeReadsTheProjectFolderAndWebModeFetchesWithoutCaching()
        {
            const string hotUpdate = "Assets/Game/Resources_moved/HotUpdateDlls/HotUpdate";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, "project", hotUpdate))!);
            File.WriteAllText(Path.Combine(Dir, "project", hotUpdate + ".dll"), "editor");
            // In the editor, Init chooses EditorSimulateMode and reads the asset straight from the
            // project folder under Dir.
            Application.isEditor = true;
            AppData.ResUrl = "https://cdn.launcher-service.example";
            Init(YooUpdateManager.DownloadType.DefaultPackage);
            Assert.Equal(EPlayMode.EditorSimulateMode, YooUpdateManager.mPlayMode);
            Assert.Equal("editor", System.Text.Encoding.UTF8.GetString(Load(hotUpdate)));

            Application.isEditor = false;
            MakeDefaultPackage(CdnPackage);
            // Web mode returns the CDN bytes but never creates the persistent yoo cache folder.
            UseServer(EPlayMode.WebPlayMode);
            Init(YooUpdateManager.DownloadType.DefaultPackage);
            Assert.Equal(File.ReadAllBytes(Path.Combine(CdnPackage, "HotUpdate.dll")), Load(hotUpdate));
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "yoo")));
        }

        [Fact]
        public void VideoPackageRegistersAndBecomesTheVideoPackage()
        {
            // Video packages sit under Video/<VideoVersion>/<package>, so VideoVersion "7" below
            // must match this path.
            MakePackage(Path.Combine(Cdn, "AIEducation", "Video", "7", "lesson1"), "lesson1", "3",
                new Dictionary<string, (string, byte[])> { ["Assets/Video/intro"] = ("intro.mp4", new byte[64]) });
            UseServer(EPlayMode.HostPlayMode);
            AppData.VideoVersion = "7";

            Init(YooUpdateManager.DownloadType.VideoPackage, "lesson1");
            Assert.True(YooUpdateManager.OnGetHasInitVideoPackage("lesson1"));
            Assert.Same(YooUpdateManager.InitVideoPackages["lesson1"], YooUpdateManager.VideoPackage);
            // Initializing the package also stores a PlayerPrefs key named after it.
            Assert.True(PlayerPrefs.HasKey("lesson1"));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "yoo", "lesson1", "intro.mp4")));

            var runner = new GameObject("unload").AddComponent<MonoBehaviour>();
            var done = runner.StartCoroutine(YooUpdateManager.ForceUnloadAllAssets("lesson1"));
            // Unloading is confirmed when a later load of the video asset fails.
            Run(() => YooAssets.TryGetPackage("lesson1").LoadAssetAsync<TextAsset>("Assets/Video/intro").Status == EOperationStatus.Failed);
        }

        [Fact]
        public void AFileTheServerLacksFailsTheDownload()
        {
            MakeDefaultPackage(CdnPackage);
            // With one listed file missing on the server, the download as a whole fails.
            File.Delete(Path.Combine(CdnPackage, "System.dll"));
            UseServer(EPlayMode.HostPlayMode);

            Init(YooUpdateManager.DownloadType.DefaultPackage);
            Run(() => YooUpdateManager.downloader.IsDone);
            Assert.Equal(EOperationStatus.Failed, YooUpdateManager.downloader.Status);
            // The failure shows up both in the slider text and in a log line that names the file.
            Assert.EndsWith("下载资源失败", _text.text);
            Assert.Contains(Logs, l => l.StartsWith("下载 出错System.dll"));

            // Common packages use ConfigVersion in their path, here Common/1/quiz.
            AppData.ConfigVersion = "1";
            var quiz = Path.Combine(Cdn, "AIEducation", "Common", "1", "quiz");
            MakePackage(quiz, "quiz", "1", new Dictionary<string, (string, byte[])> { ["Assets/Quiz/a"] = ("a.bundle", new byte[8]) });
            File.Delete(Path.Combine(quiz, "a.bundle"));
            Init(YooUpdateManager.DownloadType.CommonPackage, "quiz");
            // A common package whose download fails is not registered.
            Assert.False(YooUpdateManager.InitCommonPackages.ContainsKey("quiz"));
        }

        [Fact]
        public void InitWithoutServerAddressThrowsAndAFailedVersionRequestIsPreparationFail()
        {
            YooUpdateManager.mPlayMode = EPlayMode.HostPlayMode;
            var init = YooUpdateManager.Init();
            // In HostPlayMode with no server address set, the first step throws before the state
            // changes from None.
            Assert.Throws<Exception>(() => init.MoveNext());
            Assert.Equal(YooUpdateManager.DownloadState.None, YooUpdateManager.downloadState);

            // The server runs but no package was built, so the version request fails.
            UseServer(EPlayMode.HostPlayMode);
            YooUpdateManager.downloadType = YooUpdateManager.DownloadType.DefaultPackage;
            var finished = false;
            // The wrapper sets finished only after Init has run to its end, because DownloadEnd is
            // never reached here.
            IEnumerator InitToTheEnd()
            {
                yield return YooUpdateManager.Init(true);
                finished = true;
            }
            new GameObject("runner").AddComponent<MonoBehaviour>().StartCoroutine(InitToTheEnd());
            Run(() => finished);
            Assert.Equal(YooUpdateManager.DownloadState.PreparationFail, YooUpdateManager.downloadState);
        }

        [Fact]
        public void DownloadTipsCloseQuitsForTheDefaultPackageAndCancelsOtherwise()
        {
            var canvas = new GameObject("Canvas").transform;
            var prefab = Resources.Load<UIDownloadTips>("HotUpdate/UIDownloadTips");
            YooUpdateManager.downloadType = YooUpdateManager.DownloadType.DefaultPackage;
            Object.Instantiate(prefab, canvas);
            PlayerLoop.Command("click btn_close");
            // For the default package, closing the tips dialog quits the application.
            Assert.Contains("Application.Quit", Logs);

            PlayerLoop.Reset();
            canvas = new GameObject("Canvas").transform;
            YooUpdateManager.downloadType = YooUpdateManager.DownloadType.VideoPackage;
            YooUpdateManager.hotUpdate = false;
            // A downloader for an empty package with the flag cleared stands in as an active
            // download for the dialog to cancel.
            var downloader = YooUpdateManager.downloader = YooAssets.CreatePackage("tips").CreateResourceDownloader(1, 1);
            YooUpdateManager._startDownloading = false;
            var tips = Object.Instantiate(prefab, canvas);
            // After one frame the dialog shows its chapter size description.
            PlayerLoop.Frame();
            Assert.StartsWith("此章节大小", GameObject.Find("tx_desc").GetComponent<TextMeshProUGUI>().text);
            PlayerLoop.Command("click btn_close");
            PlayerLoop.Frame();

            // Closing the dialog for a video package cancels the downloader, clears it, sets both
            // flags and destroys the dialog.
            Assert.Equal(EOperationStatus.Failed, downloader.Status);
            Assert.Null(YooUpdateManager.downloader);
            Assert.True(YooUpdateManager._startDownloading);
            Assert.True(LoadHotUpdate.deletePackage);
            Assert.False(tips);
        }
    }
}
