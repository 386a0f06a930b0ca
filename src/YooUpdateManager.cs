/*
 * Drives one YooAsset package through a run: Init picks a URL and a package name from the static
 * downloadType, then calls the mode-specific initialisation, the version request, the manifest
 * update and either a direct registration or a download. Every step shares state through static
 * fields such as package, packageName, UpdateResUrl and downloadState. A failure in the version or
 * manifest step sets PreparationFail, and each later step checks that value and stops.
 * SetPackageByName ends a run by recording the package, clearing unused cache files and resetting
 * package and packageName. Progress and status text go to the UI widgets registered through the
 * public OnSetSlider overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using HybridCLR;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YooAsset;

namespace Game.Scripts.Main
{
    public class YooUpdateManager : MonoBehaviour
    {
        /// <summary>
        /// Init sets Preparation, and a version or manifest failure sets PreparationFail.
        /// StartDownload and the file-begin callback set Downloading. SetPackageByName and the
        /// error callback set DownloadEnd.
        /// </summary>
        public enum DownloadState
        {
            None,
            Preparation,
            PreparationFail,
            Downloading,
            DownloadEnd,
        }

        /// <summary>
        /// Selects the URL, the label and the registry used by Init and SetPackageByName. None
        /// matches no case, so the values from the previous run carry over.
        /// </summary>
        public enum DownloadType
        {
            None,
            DefaultPackage, // 热更包
            VideoPackage,   // 视频包
            CommonPackage,   // 通用包（泛交互）
        }

        /// <summary>
        /// This label is put into the progress and result messages, for example the start and
        /// finish text.
        /// </summary>
        public static string downloadName;
        /// <summary>
        /// Must be set before Init is called, because every branch of the run reads it.
        /// </summary>
        public static DownloadType downloadType = DownloadType.None;
        public static DownloadState downloadState = DownloadState.None;
        public static bool initMainpackage = false;
        /// <summary>
        /// Holds the working package for the current run only. SetPackageByName sets it back to
        /// null when the run ends.
        /// </summary>
        public static ResourcePackage package = null;
        public static ResourcePackage MainPackage =null;
        public static ResourcePackage VideoPackage = null;
        /// <summary>
        /// Keyed by package name. A video package is added only when its run succeeds.
        /// </summary>
        public static Dictionary<string, ResourcePackage> InitVideoPackages=new Dictionary<string, ResourcePackage>();
        public static Dictionary<string, ResourcePackage> InitCommonPackages=new Dictionary<string, ResourcePackage>();
        /// <summary>
        /// Calls GameObject.Find on every access, so it throws if no active object named "Canvas"
        /// exists.
        /// </summary>
        public static Transform Canvas => GameObject.Find("Canvas").transform;
        public static Transform TipsParent => GameObject.Find("Tips").transform;


        /// <summary>
        /// With ResUrl "R", Platform "Android" and ResVersion "3", this gives
        /// "R/AIEducation/Android/3". The AppData values are read again on every access.
        /// </summary>
        private static string UpdateMainResUrl =>
            $"{AppData.ResUrl}/AIEducation/{AppData.Platform}/{AppData.ResVersion}";

        private static string UpdateVideoResUrl =>
            $"{AppData.ResUrl}/AIEducation/Video/{AppData.VideoVersion}";

        private static string CommonPackageResUrl =>
            $"{AppData.ResUrl}/AIEducation/Common/{AppData.Production}";

        /// <summary>
        /// Init assigns this only for DefaultPackage, so for video and common runs the caller must
        /// set it first. SetPackageByName resets it to "".
        /// </summary>
        public static string packageVersion = "";
        public static string packageName = "";
        public static string MainPackageName = "DefaultPackage";
        public static string VideoPackageName = "VideoPackage";

        /// <summary>
        /// When true, progress goes to the Slider and the percentage text is updated. When false,
        /// it goes to the Image fill.
        /// </summary>
        public static bool hotUpdate = true;
        public static TextMeshProUGUI tx_slider;
        public static Slider sp_slider;
        public static Image sp_sliderImage;

        /// <summary>
        /// In the editor, Init overwrites this with EditorSimulateMode. The field is static, so the
        /// override stays for later runs.
        /// </summary>
        public static EPlayMode mPlayMode = EPlayMode.OfflinePlayMode; //HostPlayMode offlinePlayMode
        public static string UpdateResUrl = "";
        public static int count;
        public static int maxCount;

        /// <summary>
        /// Any platform that is not listed, such as Linux or WebGL, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Platform
        {
            get
            {
                return Application.platform switch
                {
                    RuntimePlatform.OSXEditor => "Mac",
                    RuntimePlatform.OSXPlayer => "Mac",
                    RuntimePlatform.WindowsEditor => "PC",
                    RuntimePlatform.IPhonePlayer => "iOS",
                    RuntimePlatform.Android => "Android",
                    RuntimePlatform.WindowsPlayer => "PC",
                    _ => throw new ArgumentOutOfRangeException(Application.platform.ToString())
                };
            }
        }

        //热更新进度
        public static float downloading = 0f;

        /// <summary>
        /// Set only when a download has files to fetch, so a run with nothing to download leaves
        /// the previous value in place.
        /// </summary>
        public static long TotalDownloadBytes;

        public static string updateLog = "";

        /// <summary>
        /// 资源文件的异步操作句柄
        /// </summary>
        public static ResourceDownloaderOperation downloader;
        
        /// <summary>
        /// Runs the steps in order: initialise, request version, update manifest, then download or
        /// register. Each step depends on the package and version set by the step before it, so a
        /// failed version or manifest step ends the run in PreparationFail. Throws before any state
        /// changes if no server address is set.
        /// </summary>
        public static IEnumerator Init(bool directDownload = true)
        {
            // The exception propagates out of the coroutine's MoveNext on its first step, so the
            // run ends before any state is set.
            if (string.IsNullOrEmpty(AppData.ResUrl))
            {
                throw new Exception($"[{downloadType}] The server address is not available. Please check the network.");
            }

            downloadState = DownloadState.Preparation;
            _startDownloading = false;
            downloading = 0;
            switch (downloadType)
            {
                case DownloadType.DefaultPackage:
                    UpdateResUrl = UpdateMainResUrl;
                    packageName = MainPackageName;
                    downloadName = "资源包";
                    break;
                case DownloadType.VideoPackage:
                    // The video URL adds the caller's package name, for example
                    // "R/AIEducation/Video/5/lesson1".
                    UpdateResUrl = UpdateVideoResUrl+"/"+packageName;
                    downloadName = "视频包";
                    break;
                case DownloadType.CommonPackage:
                    UpdateResUrl = CommonPackageResUrl+"/"+packageName;
                    downloadName = "子资源包";
                    break;
            }

            Debug.Log("设置资源: " + packageName + " " + UpdateResUrl);
            // YooAssets is initialised once per process, and later runs skip this step.
            if (!YooAssets.Initialized)
            {
                YooAssets.Initialize();
                Debug.Log($"[{downloadType}] Yoo初始化完成");
            }

            package = YooAssets.TryGetPackage(packageName);
            // A later run for the same name reuses the registered package instead of creating a
            // second one.
            if (package == null)
                package = YooAssets.CreatePackage(packageName);
            // Every run replaces the default package, so the most recent Init decides which
            // package that is.
            YooAssets.SetDefaultPackage(package);
            // 如果在Unity编辑器下。
            if (Application.isEditor)
            {
                mPlayMode = EPlayMode.EditorSimulateMode;
            }

            // The editor and offline modes register the package without downloading. The host and
            // web modes go through ReadyToDownload, which compares against the remote manifest.
            switch (mPlayMode)
            {
                case EPlayMode.EditorSimulateMode:
                {
                    // A failed initialisation is only logged, so the version and manifest steps
                    // still run and depend on their own status checks.
                    yield return YooBuildByEditorSimulateMode();
                    yield return UpdatePackageVersion();
                    yield return UpdatePackageManifest();
                    //编辑器中下载完成
                    yield return SetPackageByName(true);
                    break;
                }
                case EPlayMode.OfflinePlayMode:
                {
                    yield return YooBuildByOfflinePlayMode();
                    yield return UpdatePackageVersion();
                    yield return UpdatePackageManifest();
                    //离线模式下下载完成
                    yield return SetPackageByName(true);
                    break;
                }
                case EPlayMode.HostPlayMode:
                {
                    yield return YooBuildHostPlayMode();
                    yield return UpdatePackageVersion();
                    yield return UpdatePackageManifest();
                    //线上资源更新比较单独不一样
                    yield return ReadyToDownload();
                    break;
                }
                case EPlayMode.WebPlayMode:
                {
                    yield return YooBuildWebPlayMode();
                    yield return UpdatePackageVersion();
                    yield return UpdatePackageManifest();
                    yield return ReadyToDownload();
                    break;
                }
            }

            // Waits one extra frame after the chosen sequence before the coroutine ends.
            yield return null;
        }

        private static IEnumerator YooBuildByEditorSimulateMode()
        {
            // Runs a simulated build for the package name and initialises the package from that
            // build's root directory.
            var simulateBuildResult = EditorSimulateModeHelper.SimulateBuild(packageName);
            var packageRoot = simulateBuildResult.PackageRootDirectory;
            var createParameters = new EditorSimulateModeParameters();
            createParameters.EditorFileSystemParameters = FileSystemParameters.CreateDefaultEditorFileSystemParameters(packageRoot);
            var initOperation = package.InitializeAsync(createParameters);
            yield return initOperation;
            if (initOperation.Status == EOperationStatus.Succeed)
            {
                Debug.Log("资源包初始化成功！");
            }
            else
            {
                Debug.LogError($"资源包初始化失败：{initOperation.Error}");
            }
        }

        private static IEnumerator YooBuildByOfflinePlayMode()
        {
            // Uses only the files built into the app, so this mode has no remote URL.
            var buildinFileSystemParams = FileSystemParameters.CreateDefaultBuildinFileSystemParameters();
            var createParameters = new OfflinePlayModeParameters();
            createParameters.BuildinFileSystemParameters = buildinFileSystemParams;
            InitializationOperation initOperation = package.InitializeAsync(createParameters);
            yield return initOperation;
            if (initOperation.Status == EOperationStatus.Succeed)
            {
                Debug.Log("资源包初始化成功！");
            }
            else
            {
                Debug.LogError($"资源包初始化失败：{initOperation.Error}");
            }
        }

        private static IEnumerator YooBuildHostPlayMode()
        {
            // Both hosts are the same URL, so the fallback URL requests the same place again.
            string defaultHostServer = UpdateResUrl;
            string fallbackHostServer = UpdateResUrl;
            IRemoteServices remoteServices = new RemoteServices(defaultHostServer, fallbackHostServer);


            var cacheFileSystemParams = FileSystemParameters.CreateDefaultCacheFileSystemParameters(remoteServices);
            var buildinFileSystemParams = FileSystemParameters.CreateDefaultBuildinFileSystemParameters();
            // For video packages, both file systems are told to append file extensions to stored
            // bundle files.
            if (downloadType == DownloadType.VideoPackage)
            {
                cacheFileSystemParams.AddParameter(FileSystemParametersDefine.APPEND_FILE_EXTENSION, true);
                buildinFileSystemParams.AddParameter(FileSystemParametersDefine.APPEND_FILE_EXTENSION, true);
            }

            var createParameters = new HostPlayModeParameters();
            // For example, StreamingAssets/yoo/lesson1/lesson1.version. When this file is missing,
            // only the remote cache is used.
            var file = Path.Combine(Application.streamingAssetsPath, "yoo", packageName, packageName+ ".version");
            if (File.Exists(file))
            {
                Debug.Log($"本地存在 {file} 文件");
                createParameters.BuildinFileSystemParameters = buildinFileSystemParams;
            }
            else
            {
                Debug.Log($"本地不存在 {file} 文件");
                // Without the local version file, the built-in file system is left out and content
                // comes from the remote cache alone.
                createParameters.BuildinFileSystemParameters = null;
            }

            createParameters.CacheFileSystemParameters = cacheFileSystemParams;
            var initOperation = package.InitializeAsync(createParameters);
            yield return initOperation;

            if (initOperation.Status == EOperationStatus.Succeed)
            {
                Debug.Log("资源包初始化成功！");
            }
            else
            {
                Debug.LogError($"资源包初始化失败：{initOperation.Error}");
            }
        }

        private static IEnumerator YooBuildWebPlayMode()
        {
            string defaultHostServer = UpdateResUrl;
            string fallbackHostServer = UpdateResUrl;
            IRemoteServices remoteServices = new RemoteServices(defaultHostServer, fallbackHostServer);

            var cacheFileSystemParams = FileSystemParameters.CreateDefaultWebServerFileSystemParameters();
            // The web remote file system fetches from the URLs given by RemoteServices, and the
            // web server parameters use the default settings.
            var remoteFileSystemParams = FileSystemParameters.CreateDefaultWebRemoteFileSystemParameters(remoteServices);


            var createParameters = new WebPlayModeParameters();
            createParameters.WebServerFileSystemParameters = cacheFileSystemParams;
            createParameters.WebRemoteFileSystemParameters = remoteFileSystemParams;

            var initOperation = package.InitializeAsync(createParameters);
            yield return initOperation;

            if (initOperation.Status == EOperationStatus.Succeed)
            {
                Debug.Log("资源包初始化成功！");
            }
            else
            {
                Debug.LogError($"资源包初始化失败：{initOperation.Error}");
            }
        }

        //同步资源版本
        private static IEnumerator UpdatePackageVersion()
        {
            // This delay uses real time, so a paused or scaled Time.timeScale does not stretch it.
            yield return new WaitForSecondsRealtime(0.5f);
            var operation = package.RequestPackageVersionAsync();
            yield return operation;
            if (operation.Status != EOperationStatus.Succeed)
            {
                Debug.Log("正在获取版本信息失败");
                Debug.LogError("更新失败" + operation.Error);
                // This state makes the manifest, download and registration steps end immediately.
                downloadState = DownloadState.PreparationFail;
                yield break;
            }

            // The manifest request below reads this version.
            packageVersion = operation.PackageVersion;
            Debug.Log("版本号" + operation.PackageVersion);
        }

        //同步资源清单
        private static IEnumerator UpdatePackageManifest()
        {
            // A failed version request leaves packageVersion stale, so the manifest is not asked for.
            if (downloadState == DownloadState.PreparationFail) yield break;
            yield return new WaitForSecondsRealtime(0.5f);
            // Resets the progress bar to 0 before the manifest request starts.
            OnSetSlider("正在获取资源清单...", 0);
            var operation = package.UpdatePackageManifestAsync(packageVersion);
            yield return operation;
            if (operation.Status != EOperationStatus.Succeed)
            {
                Debug.Log("正在获取资源清单失败");
                Debug.LogError("更新失败" + operation.Error);
                downloadState = DownloadState.PreparationFail;
                yield break;
            }

            Debug.Log("资源清单" + operation.Status);
            OnSetSlider("获取资源清单成功...", 1);
        }

        private static IEnumerator ReadyToDownload()
        {
            // Stops early when an earlier step has already failed.
            if (downloadState == DownloadState.PreparationFail) yield break;
            yield return new WaitForSecondsRealtime(0.5f);
            OnSetSlider("开始下载" + downloadName +"资源...", 0);

            // Up to 10 files download at once, and a failed file is retried up to 3 times.
            int downloadingMaxNum = 10;
            int failedTryAgain = 3;
            downloader = package.CreateResourceDownloader(downloadingMaxNum, failedTryAgain);
            if (downloader == null)
            {
                Debug.LogError(downloadName + "为空");
            }

            Debug.Log("资源数量" + downloader.TotalDownloadCount);

            // When nothing needs fetching, the package is registered straight away and no
            // callbacks are attached.
            if (downloader.TotalDownloadCount == 0)
            {
                yield return SetPackageByName(true);
                Debug.Log("没有资源可以更新===========" + downloader.TotalDownloadCount);
                yield break;
            }

            // The callbacks are attached before BeginDownload is called, so none of them are
            // missed.
            TotalDownloadBytes = downloader.TotalDownloadBytes; //总大小
            downloader.DownloadFinishCallback = OnDownloadOverFunction; //下载完成
            downloader.DownloadErrorCallback = OnDownloadErrorFunction; //下载出错
            downloader.DownloadUpdateCallback = OnDownloadProgressUpdateFunction;
            downloader.DownloadFileBeginCallback = OnStartDownloadFileFunction; // 开始下载

            if (HasAvailableSpace())
            {
                StartDownload();
            }
            else
            {
                OnCreateDownloadTips();
                // Polls every fixed update until StartDownload sets _startDownloading.
                while (!_startDownloading)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            
            // Waits for the whole downloader operation, after which its Status reports the overall
            // outcome.
            yield return downloader;
            if (downloader != null)
            {
                // Registration always runs, but a video or common package is only recorded when the
                // download succeeded.
                yield return SetPackageByName(downloader.Status == EOperationStatus.Succeed);
                if (downloader.Status == EOperationStatus.Succeed)
                {
                    Debug.Log("ReadyToDownload 更新完成 " + downloader.PackageName);
                }
                else
                {
                    Debug.Log("ReadyToDownload 更新失败 " + downloader.PackageName);
                }
            }
        }

        //设置资源包为默认资源包
        private static IEnumerator SetPackageByName(bool state = true)
        {
            // A failed version or manifest step leaves nothing to register.
            if (downloadState == DownloadState.PreparationFail) yield break;
            Debug.Log("设置包体：" + packageName);
            switch (downloadType)
            {
                case DownloadType.DefaultPackage:
                    // The main package is recorded whether or not the download succeeded.
                    MainPackage = package;
                    break;
                case DownloadType.VideoPackage:
                    if (state)
                    {
                        // Leaves a persistent 1 under the package name the first time the package
                        // succeeds, and later successes keep the existing value.
                        if (!PlayerPrefs.HasKey(packageName))
                        {
                            PlayerPrefs.SetInt(packageName, 1);
                        }

                        InitVideoPackages[packageName] = package;
                        // Makes the new package the active VideoPackage and unloads the assets of
                        // the previous one first.
                        yield return OnTryGetVideoPackage(packageName);
                    }

                    break;
                case DownloadType.CommonPackage:
                    if (state) InitCommonPackages[packageName] = package;
                    break;
            }

            // Deletes cached bundle files that the current manifest no longer references.
            var operation = package.ClearCacheFilesAsync(EFileClearMode.ClearUnusedBundleFiles);

            //资源清理
            yield return operation;
            Debug.Log("清理缓存完成");
            downloadState = DownloadState.DownloadEnd;
            // Resetting the name means a later video or common run must set packageName again
            // before calling Init.
            packageName = "";
            package = null;
            yield return null;
        }


        /// <summary>
        /// Public so that code outside the download coroutine can start a download that is waiting.
        /// Setting _startDownloading ends the wait loop in ReadyToDownload.
        /// </summary>
        public static void StartDownload()
        {
            downloadState = DownloadState.Downloading;
            Debug.Log("StartDownload");
            downloader?.BeginDownload();
            _startDownloading = true;
        }

        private static bool HasAvailableSpace()
        {
            return true;
        }


        public static bool _startDownloading = false;

        // Listener for loading download messages
        private static void OnCreateDownloadTips()
        {
            // If the prefab cannot be loaded, no prompt is shown, and the wait loop keeps running
            // until StartDownload is called elsewhere.
            var tips = Resources.Load<UIDownloadTips>("HotUpdate/UIDownloadTips");
            if (tips)
            {
                var downloadTips = Instantiate(tips, Canvas);
                downloadTips.OnStorageSpaceFull();
            }
        }

        private static void OnStartDownloadFileFunction(DownloadFileData data)
        {
            downloadState = DownloadState.Downloading;
            Debug.Log(string.Format("开始下载{0}文件大小{1}", data.FileName, data.FileSize));
        }

        private static void OnDownloadOverFunction(DownloaderFinishData data)
        {
            if (data.Succeed)
            {
                 // Both outcomes fill the bar to 1, and only the text differs.
                 OnSetSlider(downloadName + "下载资源成功", 1);
            }
            else
            {
                OnSetSlider(downloadName + "下载资源失败", 1);
            }

            Debug.Log(string.Format("下载结果{0}", data.Succeed));
        }


        // Listening for download progress updates
        private static void OnDownloadProgressUpdateFunction(DownloadUpdateData value)
        {
            // Prevents a division by zero when the total size is not known yet.
            if (value.TotalDownloadBytes <= 0) return;
            // For example, 25 of 100 bytes gives val 0.25 and the text "25.00".
            var val = (float)value.CurrentDownloadBytes / value.TotalDownloadBytes;
            downloading = val;
            var rate = (float)value.CurrentDownloadBytes / value.TotalDownloadBytes * 100;
            string text = rate.ToString("F2");
            if (hotUpdate)
            {
                OnSetSlider("正在下载"+downloadName+"资源..." + text + "%", val);
            }

            Debug.Log(
                $"正在下载{downloading}文件总数：{value.TotalDownloadCount}" +
                $"已下载文件：{value.CurrentDownloadCount}" +
                $"下载总大小：{value.TotalDownloadBytes}" +
                $"已下载大小：{value.CurrentDownloadBytes}");
        }

        // Listening download error
        private static void OnDownloadErrorFunction(DownloadErrorData data)
        {
            // Any file error sets DownloadEnd, while ReadyToDownload still reads the final result
            // from downloader.Status.
            downloadState = DownloadState.DownloadEnd;
            Debug.Log("下载 出错" + data.FileName + "+" + data.ErrorInfo);
        }

        private IEnumerator DestroyPackage()
        {
            ResourcePackage package = YooAssets.GetPackage("DefaultPackage");
            // The package must be destroyed before it is removed from YooAssets, so removal waits
            // for the destroy operation.
            DestroyOperation operation = package.DestroyAsync();
            yield return operation;

            bool removeResult = YooAssets.RemovePackage(package.PackageName);
            if (removeResult)
            {
                Debug.Log("移除成功！");
            }
        }

        //资源下载
        public static void OnSetSlider(TextMeshProUGUI stx_slider, Image ssp_slider)
        {
            tx_slider = stx_slider;
            sp_sliderImage = ssp_slider;
        }

        /// <summary>
        /// Used when hotUpdate is true, in which case progress shows as the Slider value.
        /// </summary>
        public static void OnSetSlider(TextMeshProUGUI stx_slider, Slider ssp_slider)
        {
            tx_slider = stx_slider;
            sp_slider = ssp_slider;
        }


        /// <summary>
        /// Routes the update by hotUpdate, and each widget is written only when it exists.
        /// </summary>
        private static void OnSetSlider(string str, float f)
        {
            if (hotUpdate)
            {
                if (tx_slider)
                {
                    tx_slider.text = str;
                }

                if (sp_slider)
                {
                    sp_slider.value = f;
                }

                return;
            }

            if (tx_slider)
            {
                tx_slider.text = str;
            }

            if (sp_sliderImage)
            {
                sp_sliderImage.fillAmount = f;
            }
        }


        public static void StartForceUnloadAllAssets()
        {
        }

        public static IEnumerator ForceUnloadAllAssets(string unloadPackageName)
        {
            // An unknown name does nothing. The package stays registered in YooAssets and in the
            // dictionaries above.
            ResourcePackage resourcePackage = YooAssets.TryGetPackage(unloadPackageName);
            if (resourcePackage != null)
            {
                var operation = resourcePackage.DestroyAsync();
                yield return operation;
            }
        }

        public static IEnumerator OnTryGetVideoPackage(string packageName)
        {
            // The assets of the previously active video package are unloaded before the switch.
            if (VideoPackage != null)
            {
                var operation = VideoPackage.UnloadAllAssetsAsync();
                yield return operation;
            }

            // If the name is not registered, VideoPackage keeps its previous package, whose assets
            // were just unloaded.
            if (InitVideoPackages.ContainsKey(packageName))
            {
                VideoPackage = InitVideoPackages[packageName];
            }
        }

        public static bool OnGetHasInitVideoPackage(string packageName)
        {
            if (InitVideoPackages == null)
            {
                return false;
            }

            // True once a video run for this name has succeeded in this session.
            return InitVideoPackages.ContainsKey(packageName);
        }
    }
}
