/*
 * Runs the startup chain: the version check, the privacy consent check, the resource update,
 * loading the code assemblies and opening the Login scene. Launch plays the music and compares the
 * app version with AppData.MinimumAppVersion. It stops if the app is too old, and also stops when
 * no consent is stored. In that case PrivacyTips calls OnStartOnInitUpdate later, once the user
 * accepts. The update coroutine first initialises YooUpdateManager. It then caches the HotUpdate
 * and AOT dll bytes in s_assetDatas and registers the AOT metadata. Only after that does StartGame
 * load the HotUpdate assembly from the cache and open the scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using YooAsset;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System;
using System.Reflection;
using HybridCLR;
using UnityEngine.SceneManagement;

namespace Game.Scripts.Main
{
    public class LoadHotUpdate : MonoBehaviour
    {
        /// <summary>
        /// Built from AppData.ResUrl each time it is read; the text it points to fills the log
        /// panel.
        /// </summary>
        private string updateUrl => AppData.ResUrl + "/AIEducation/HotUpdateLog.txt";
        public TextMeshProUGUI tx_slider;
        public Slider sp_slider;
        public TextMeshProUGUI tx_log;
        public GameObject logpanel;
        public Button btn_log;
        public Button btn_closeLog;
        private string FirstChapterName = "TANG_Story_1_P_1";
        public AudioSource audioSource;
        public PrivacyTips privacyTips;
        private string bgmPath = "audio/hotupdate";

        /// <summary>
        /// Each name here is loaded after "HotUpdate" by LoadDllAssets and later read back by the
        /// same bare name for metadata registration.
        /// </summary>
        private static List<string> AOTMetaAssemblyFiles { get; } = new List<string>()
        {
            "mscorlib",
            "System",
            "System.Core",
        };

        /// <summary>
        /// Maps a bare dll name to its raw bytes. It is static, so it outlives this component, and
        /// it must be filled by LoadDllAssets before any ReadBytesFromStreamingAssets call.
        /// </summary>
        private static Dictionary<string, byte[]> s_assetDatas = new Dictionary<string, byte[]>();
        static Assembly _hotUpdateAss;
        /// <summary>
        /// Set to true by UIDownloadTips when a non-default download is closed.
        /// </summary>
        public static bool deletePackage = false;
        private void Awake()
        {
            Application.targetFrameRate = 60;
            // Keeps the player running without focus, so the update coroutines here keep
            // advancing.
            Application.runInBackground = true;

            // Kept hidden until Launch finds that no consent is stored.
            if (privacyTips)
            {
                privacyTips.gameObject.SetActive(false);
            }
        }
        public void Launch()
        {
            Instantiate(Resources.Load<GameObject>(Path.Combine("Prefab", "VersionInfo")), transform.parent);
            if (logpanel)
            {
                logpanel.SetActive(false);
            }
            if (btn_log)
            {
                btn_log.onClick.AddListener(() =>
                {
                    if (logpanel)
                    {
                        logpanel.SetActive(true);
                    }
                });
            }
            if (btn_closeLog)
            {
                btn_closeLog.onClick.AddListener(() =>
                {
                    if (logpanel)
                    {
                        logpanel.SetActive(false);
                    }
                });
            }
            // Music starts before the checks, so it plays even when the version tips or the
            // privacy panel end the launch.
            OnPlayMusic();
            // The version tips are already on screen when this is true, so neither the privacy
            // check nor the update runs.
            if (OnCheckAppVersion())
            {
                return;
            }
            OnCheckPrivacy();
            // Launch ends here; the panel's accept button resumes the flow through
            // OnStartOnInitUpdate.
            if (!Privacy)
            {

                if (privacyTips)
                {
                    privacyTips.gameObject.SetActive(true);
                }
                return;
            }
            OnStartOnInitUpdate();
        }
        async private Task OnWebLog()
        {
            // The fetched text is also kept in YooUpdateManager.updateLog, and the panel opens
            // once it arrives.
            var content = await GameLaunch.GetWebContent(updateUrl);
            YooUpdateManager.updateLog = content;
            if (tx_log)
            {
                tx_log.text = content;
            }
            if (logpanel)
            {
                logpanel.SetActive(true);
            }
        }


        bool OnCheckAppVersion()
        {
            Debug.Log("检查PP版本=" + Application.version + "===" + AppData.MinimumAppVersion);
            // Each version string becomes a sequence of ints through LoadTools.FuncSplitStringP
            // with int.Parse.
            var appVersion = LoadTools.FuncSplitStringP(Application.version, int.Parse);
            var minVersion = LoadTools.FuncSplitStringP(AppData.MinimumAppVersion, int.Parse);
            Debug.Log("检查PP版本=" + appVersion + "===" + minVersion);
            // The first part that differs decides: 1.5.0 against 1.4.2 is new enough, 1.4.9 against
            // 1.5.0 is too old. Parts past the shorter of the two are not compared.
            var tooOld = appVersion.Zip(minVersion, (t, m) => t.CompareTo(m)).FirstOrDefault(c => c != 0) < 0;
            // If every compared part is equal, FirstOrDefault yields 0, so 1.4 against 1.4.2
            // counts as new enough.
            if (tooOld)
            {
                // Needs a GameObject named "Canvas" in the scene to parent the tips.
                Instantiate(Resources.Load<GameObject>("HotUpdate/UIPackageVersionTips"), GameObject.Find("Canvas").transform);
            }
            return tooOld;
        }
        public void OnStartOnInitUpdate()
        {
            // OnWebLog is started without awaiting it, so the log fetch runs alongside the update
            // coroutine.
            OnWebLog();
            StartCoroutine(StartHotUpdate(StartGame));
        }

        IEnumerator StartHotUpdate(Action onDownloadComplete)
        {
            yield return new WaitForFixedUpdate();
            YooUpdateManager.downloadType = YooUpdateManager.DownloadType.DefaultPackage;
            YooUpdateManager.OnSetSlider(tx_slider, sp_slider);
            // The dll loading that follows reads from MainPackage, so it has to wait for this
            // initialisation.
            yield return YooUpdateManager.Init(true);
            yield return LoadDllAssets();
            onDownloadComplete();
        }

        IEnumerator LoadDllAssets()
        {
            // "HotUpdate" comes first, then the three AOT names. For example "System.Core" is
            // loaded from "Assets/Game/Resources_moved/HotUpdateDlls/System.Core" and cached under
            // "System.Core".
            var dllNames = new List<string>() { "HotUpdate" }.Concat(AOTMetaAssemblyFiles);
            OnSetSlider("正在补充数据", 0);
            string dllpath = "Assets/Game/Resources_moved/HotUpdateDlls/";
            foreach (var item in dllNames)
            {
                string assetPath = dllpath + item;
                Debug.Log(YooUpdateManager.MainPackage);
                Debug.Log(assetPath);
                AssetHandle handle = YooUpdateManager.MainPackage.LoadAssetAsync<TextAsset>(assetPath);
                Debug.Log(handle);
                if (handle == null)
                {
                    Debug.LogError("YooUpdateManager.MainPackage.LoadAssetAsync<TextAsset>(" + assetPath + ") failed");
                }
                // AssetObject is read only after the handle has finished loading.
                yield return handle;
                byte[] bytes = (handle.AssetObject as TextAsset).bytes;
                Debug.Log($"dll:{bytes}  size:{bytes.Length}");
                s_assetDatas[item] = bytes;
            }
            // Runs after the loop, so every AOT name is already in s_assetDatas.
            LoadMetadataForAOTAssemblies();
            yield return null;
        }

        public bool Privacy = false;
        /// <summary>
        /// A missing key gives false and any non-zero stored int gives true; PrivacyTips.OnClick
        /// and OnStartLoadInitScene both store 1.
        /// </summary>
        public void OnCheckPrivacy()
        {
            Privacy = false;
            if (PlayerPrefs.HasKey(Application.productName + "Pricacy"))
            {
                Privacy = PlayerPrefs.GetInt(Application.productName + "Pricacy") != 0;
            }
        }
        void OnPlayMusic()
        {
            AudioClip ac = Resources.Load<AudioClip>(bgmPath);
            if (ac != null)
            {
                audioSource.clip = ac;
                audioSource.Play();
                // Keeps the music alive through the Single-mode load of the Login scene.
                DontDestroyOnLoad(audioSource);
            }
        }
        static void LoadMetadataForAOTAssemblies()
        {
            // Each result code is only logged, so a failed registration does not stop the launch.
            HomologousImageMode mode = HomologousImageMode.SuperSet;
            foreach (var aotDllName in AOTMetaAssemblyFiles)
            {
                var err = RuntimeApi.LoadMetadataForAOTAssembly(ReadBytesFromStreamingAssets(aotDllName), mode);
                Debug.Log($"LoadMetadataForAOTAssembly:{aotDllName}. mode:{mode} ret:{err}");
            }
        }
        /// <summary>
        /// Reads from the in-memory cache, not from disk. It throws for an uncached name, and the
        /// message gives the current cache count.
        /// </summary>
        public static byte[] ReadBytesFromStreamingAssets(string dllName)
        {
            if (!s_assetDatas.TryGetValue(dllName, out var data))
            {
                throw new Exception($"not found dll: {dllName} bytes, dll count: {s_assetDatas.Count}");
            }
            return data;
        }
        void StartGame()
        {
            Debug.Log("开始游戏====" + (YooUpdateManager.package?.ToString() == null));
            OnSetSlider("补充数据完成", 1);
            // Loads the HotUpdate dll bytes into the running domain before the scene that may
            // depend on it.
            _hotUpdateAss = Assembly.Load(ReadBytesFromStreamingAssets("HotUpdate"));

            StartCoroutine(OnStartLoadInitScene());
        }

        IEnumerator OnStartLoadInitScene()
        {
            // With hotUpdate false, UIDownloadTips shows chapter-size wording instead of the
            // general resource prompt.
            YooUpdateManager.hotUpdate = false;
            Debug.Log("开始加载场景====" + YooUpdateManager.MainPackage?.ToString());
            yield return new WaitForSecondsRealtime(0.5f);
            string sceneName = "Assets/Game/Scenes/Login";
            PlayerPrefs.SetInt(Application.productName + "Pricacy", 1);
            // LoadSceneMode.Single replaces the loader scene, which destroys this component and
            // triggers OnDestroy.
            SceneHandle sceneHandle = YooUpdateManager.MainPackage.LoadSceneAsync(sceneName, LoadSceneMode.Single, LocalPhysicsMode.None, false);
            yield return sceneHandle;
        }

        /// <summary>
        /// Either widget may be unassigned; each is updated only when present.
        /// </summary>
        void OnSetSlider(string str, float f)
        {
            if (tx_slider)
            {
                tx_slider.text = str;
            }
            if (sp_slider)
            {
                sp_slider.value = f;
            }
        }

        private void OnDestroy()
        {
            // The null-conditional covers the case where the package was never initialised.
            YooUpdateManager.MainPackage?.UnloadUnusedAssetsAsync();
        }
    }
}
