/*
 * Covers the screen that follows the config: the version text, the privacy dialog and its stored
 * consent, the minimum app version check, the update log panel, the splash video button and the
 * Escape handler. Consent is kept in PlayerPrefs under Application.productName plus "Pricacy".
 * With consent stored the dialog is skipped and the update starts. With a package in
 * StreamingAssets, the offline play mode set by Harness ends in the Login scene.
 */
using System.IO;
using Example;
using Game.Scripts.Main;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class LaunchScreenTests : Harness
    {
        private const string UpdateLog = "更新日志 1.0.0";

        private static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void WithoutConsentTheDialogAsksAndAcceptingStartsTheUpdate()
        {
            StartServer();
            // The package goes into StreamingAssets/yoo/DefaultPackage, the built-in folder that
            // offline mode reads, so the update can finish in Login.
            MakeDefaultPackage(Path.Combine(Application.streamingAssetsPath, "yoo", "DefaultPackage"));
            var scene = LaunchScene.Build();
            Run(() => scene.PrivacyTips.gameObject.activeSelf);
            Assert.Equal($"App:1.0.0-Res:1.0.0-Video:1-Guid:{AppData.ClientGuid}", Text("VersionInfo"));
            Assert.Contains("AudioSource BGM: playing hotupdate", Logs);

            PlayerLoop.Command("click btn_log");
            Assert.True(scene.LoadHotUpdate.logpanel.activeSelf);
            PlayerLoop.Command("click btn_closeLog");
            Assert.False(scene.LoadHotUpdate.logpanel.activeSelf);
            PlayerLoop.Frame();
            PlayerLoop.Command("click btn_privacy");
            PlayerLoop.Command("click btn_childprivacy");
            Assert.Contains("OpenURL: https://www.privacy-site.example/privacy-policy/child/", Logs);
            // Declining opens the second tips, and going back closes them. No consent may be
            // stored on this path.
            PlayerLoop.Command("click btn_left");
            Assert.True(scene.PrivacyTips.senconTips.activeSelf);
            PlayerLoop.Command("click btn_Back");
            Assert.False(scene.PrivacyTips.senconTips.activeSelf);
            Assert.False(PlayerPrefs.HasKey(Application.productName + "Pricacy"));

            // Accepting stores 1 under the consent key, closes the dialog and starts the update.
            PlayerLoop.Command("click btn_right");
            Assert.Equal(1, PlayerPrefs.GetInt(Application.productName + "Pricacy"));
            Assert.False(scene.PrivacyTips.gameObject.activeSelf);
            Run(() => SceneManager.GetActiveScene().name == "Login");
            PlayerLoop.Frame();
            // BGM must still exist after the switch to Login and one more frame.
            Assert.True(GameObject.Find("BGM"));
        }

        [Fact]
        public void StoredConsentGoesStraightToTheUpdate()
        {
            // Consent is stored before the build, so the update starts without the dialog. This
            // shows as downloadState leaving None.
            PlayerPrefs.SetInt(Application.productName + "Pricacy", 1);
            StartServer();
            var scene = LaunchScene.Build();
            Run(() => YooUpdateManager.downloadState != YooUpdateManager.DownloadState.None);
            Assert.False(scene.PrivacyTips.gameObject.activeSelf);
        }

        [Fact]
        public void AppOlderThanTheMinimumShowsTheTipsAndStops()
        {
            // App 1.0.0 is older than 2.0.0, so the tips show under Canvas, and neither the dialog
            // nor the download starts.
            StartServer(s => s["Common"]!["MinimumAppVersion"] = "2.0.0");
            var scene = LaunchScene.Build();
            Run(() => GameObject.Find("UIPackageVersionTips") != null);
            PlayerLoop.Frame();

            Assert.Equal("Canvas", GameObject.Find("UIPackageVersionTips").transform.parent.name);
            Assert.False(scene.PrivacyTips.gameObject.activeSelf);
            Assert.Equal(YooUpdateManager.DownloadState.None, YooUpdateManager.downloadState);
        }

        [Fact]
        public void FirstDifferingVersionPartDecides()
        {
            // Compare 1.5.0 with 1.4.2: the first parts tie at 1, then 5 beats 4. So the app
            // counts as new enough, even though its last part, 0, is below 2.
            Application.version = "1.5.0";
            StartServer(s => s["Common"]!["MinimumAppVersion"] = "1.4.2");
            var scene = LaunchScene.Build();
            Run(() => scene.PrivacyTips.gameObject.activeSelf);
            Assert.Null(GameObject.Find("UIPackageVersionTips"));
        }

        [Fact]
        public void UpdateLogFromTheServerFillsTheLogPanel()
        {
            // Without reachability the launch chain stops early, so ResUrl is set by hand and
            // OnStartOnInitUpdate is called directly. The log is read from
            // Cdn/v2/AIEducation/HotUpdateLog.txt, the folder the server is given as content.
            Application.internetReachability = NetworkReachability.NotReachable;
            StartServer();
            Directory.CreateDirectory(Path.Combine(Cdn, "v2", "AIEducation"));
            File.WriteAllText(Path.Combine(Cdn, "v2", "AIEducation", "HotUpdateLog.txt"), UpdateLog);
            var scene = LaunchScene.Build();
            AppData.ResUrl = "https://cdn.launcher-service.example/v2";
            scene.LoadHotUpdate.OnStartOnInitUpdate();
            Run(() => Text("tx_log") == UpdateLog);
            Assert.True(scene.LoadHotUpdate.logpanel.activeSelf);
        }

        [Fact]
        public void SplashVideoPlaysAndItsButtonPausesAndResumes()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Chipvideo"));
            // The video is a one-byte file at StreamingAssets/Chipvideo/HotUpdate.mp4.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "Chipvideo", "HotUpdate.mp4"), new byte[1]);
            var scene = LaunchScene.Build();
            PlayerLoop.Frame();
            Assert.True(scene.MediaPlayer.Control.IsPlaying());

            // The button toggles. The first click pauses and hides Video; the second resumes,
            // shows it again and rewinds.
            PlayerLoop.Command("click BtnVideo");
            Assert.False(scene.MediaPlayer.Control.IsPlaying());
            Assert.False(GameObject.Find("Video"));
            PlayerLoop.Command("click BtnVideo");
            Assert.True(scene.MediaPlayer.Control.IsPlaying());
            Assert.True(GameObject.Find("Video"));
            Assert.Contains("MediaPlayer: rewound", Logs);
        }

        [Fact]
        public void EscapeQuitsOnAndroidOnly()
        {
            // Quitting is seen only through its log line: Escape does nothing on Windows and quits
            // on Android.
            new GameObject("QuitAppOnBack").AddComponent<Game.Scripts.Main.Component.QuitAppOnBack>();
            Application.platform = RuntimePlatform.WindowsPlayer;
            PlayerLoop.Command("key Escape");
            PlayerLoop.Frame();
            Assert.DoesNotContain("Application.Quit", Logs);

            Application.platform = RuntimePlatform.Android;
            PlayerLoop.Command("key Escape");
            PlayerLoop.Frame();
            Assert.Contains("Application.Quit", Logs);
        }
    }
}
