// The launch scene, built in code: its objects and the fields that the scene would wire.
using Game.Scripts.Main;
using Game.Scripts.Main.Component;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class LaunchScene
    {
        public GameLaunch GameLaunch;
        public LoadHotUpdate LoadHotUpdate;
        public PrivacyTips PrivacyTips;
        public GameObject ReminderPanel;
        public MediaPlayer MediaPlayer;

        private static GameObject Child(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        private static T Add<T>(string name, Transform parent) where T : Component =>
            Child(name, parent).AddComponent<T>();

        /// <summary>Builds everything inactive, wires the fields, then wakes it as a scene load does.</summary>
        public static LaunchScene Build()
        {
            var scene = new LaunchScene();
            var canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            var root = canvas.transform;
            var launch = scene.GameLaunch = canvas.AddComponent<GameLaunch>();
            launch.TestPanel = Add<TestPanel>("TestPanel", root);

            scene.ReminderPanel = launch.ReminderPanel = Child("ReminderPanel", root, false);
            launch.TxtTime = Add<TextMeshProUGUI>("TxtTime", launch.ReminderPanel.transform);
            launch.BtnConfirm = Add<Button>("BtnConfirm", launch.ReminderPanel.transform);

            scene.MediaPlayer = launch.mediaPlayer = Add<MediaPlayer>("MediaPlayer", Child("Video", root).transform);
            Add<Button>("BtnVideo", root).onClick.AddListener(launch.SetVideoPlayOrPause);

            var load = scene.LoadHotUpdate = launch.LoadHotUpdate = Add<LoadHotUpdate>("LoadHotUpdate", root);
            load.tx_slider = Add<TextMeshProUGUI>("tx_slider", load.transform);
            load.sp_slider = Add<Slider>("sp_slider", load.transform);
            load.btn_log = Add<Button>("btn_log", load.transform);
            load.logpanel = Child("logpanel", load.transform);
            load.tx_log = Add<TextMeshProUGUI>("tx_log", load.logpanel.transform);
            load.btn_closeLog = Add<Button>("btn_closeLog", load.logpanel.transform);
            // A root object of its own, so DontDestroyOnLoad keeps the music through the scene change.
            load.audioSource = new GameObject("BGM").AddComponent<AudioSource>();

            var tips = scene.PrivacyTips = load.privacyTips = Add<PrivacyTips>("PrivacyTips", root);
            tips.loadHotUpdate = load;
            tips.btn_privacy = Add<Button>("btn_privacy", tips.transform);
            tips.btn_childprivacy = Add<Button>("btn_childprivacy", tips.transform);
            tips.btn_left = Add<Button>("btn_left", tips.transform);
            tips.btn_right = Add<Button>("btn_right", tips.transform);
            tips.senconTips = Child("senconTips", tips.transform, false);
            tips.btn_Back = Add<Button>("btn_Back", tips.senconTips.transform);
            tips.btn_quit = Add<Button>("btn_quit", tips.senconTips.transform);

            Add<QuitAppOnBack>("QuitAppOnBack", root);
            canvas.SetActive(true);
            return scene;
        }
    }
}
