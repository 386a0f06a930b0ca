/*
 * Runs the app's start-up. On Start it begins an intro video and launches a coroutine that checks
 * connectivity, fetches two server configs, posts a guest launch event and then hands off to
 * LoadHotUpdate.Launch. Each network step is a coroutine wrapped by RunSafe, which turns an
 * exception into a failed step, shows the reminder panel and stops the chain. The panel's confirm
 * button hides it and reruns the whole sequence from the connectivity check. The steps share state
 * through static AppData fields, so their order matters: OpenLog is read only after GetAppConfig
 * has filled it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Game.Scripts.Main.Component;
using Game.Scripts.Main.Platform;
using Game.Scripts.Main.Tools;
using LitJson;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Scripts.Main
{
    public class GameLaunch : MonoBehaviour
    {
        public TestPanel TestPanel;
        public LoadHotUpdate LoadHotUpdate;
        public GameObject ReminderPanel;
        public TextMeshProUGUI TxtTime;
        public Button BtnConfirm;
        /// <summary>
        /// PlayVideo skips playback entirely when this is left unassigned.
        /// </summary>
        public MediaPlayer mediaPlayer;
        
        /// <summary>
        /// Set once in Start and not on restart, so a retried flow still posts the first launch
        /// time in the guest event.
        /// </summary>
        public static DateTime LaunchTime { get; set; }

        /// <summary>
        /// Base address for the three API routes below; each route is appended to it as a
        /// compile-time constant string.
        /// </summary>
        private const string ServerUrl = "https://api.launcher-service.example";
        private const string GetAppConfigRoute = "/Api/Config/GetAppConfig";
        private const string GetAppCommonConfigRoute = "/Api/Config/GetAppCommonConfig";
        private const string RecordByGuest = "/Api/EventLog/RecordByGuest";

        void Start()
        {
            // Registered before the flow starts so that the panel's button can retry from any
            // failure point.
            BtnConfirm.onClick.AddListener(RestartGame);
            LaunchTime = DateTime.Now;
            PlayVideo();
            StartCoroutine(StartGame());
        }
        
        private void PlayVideo()
        { 
            if (!mediaPlayer)
            {
                return;
            }
            
           OnBeginPlayVideo();
        }
        
        private void OnBeginPlayVideo()
        {
            // The clip is opened by absolute path under StreamingAssets, and the true argument
            // starts playback as soon as it opens.
            string path = Path.Combine(Application.streamingAssetsPath, "Chipvideo/HotUpdate.mp4");
            mediaPlayer.OpenMedia(RenderHeads.Media.AVProVideo.MediaPathType.AbsolutePathOrURL, path, true);
        }

        public void SetVideoPlayOrPause()
        {
            if (mediaPlayer.Control.IsPlaying())
            {
                // Hiding the parent object hides the whole video display as well as pausing
                // playback.
                mediaPlayer.transform.parent.gameObject.SetActive(false);
                mediaPlayer.Pause();
            }
            else
            {
                mediaPlayer.transform.parent.gameObject.SetActive(true);
                mediaPlayer.Play();
                // Rewinding after Play makes the clip start again from its beginning instead of
                // resuming where it was paused.
                mediaPlayer.Rewind(false);
            }
        }
        
        private void RestartGame()
        {
            // The panel is hidden and its button disabled first, so another tap cannot start a
            // second flow while this one runs.
            OpenReminderPanel(false);
            StartCoroutine(StartGame());
        }
        

        private IEnumerator StartGame()
        {
            // Runs on every attempt, including each retry from the reminder panel.
            PlatMsgManager.Instance.Init();

            // With no network interface at all, the flow fails at once without sending any
            // request.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                OpenReminderPanel(true);
                yield break;
            }
            
            // A HEAD request to a fixed external site confirms real internet access, since
            // internetReachability only reports whether a network is available; the using
            // declaration disposes the request when the coroutine ends.
            using var request = new UnityWebRequest("https://www.baidu.com");
            request.method = UnityWebRequest.kHttpVerbHEAD;
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                OpenReminderPanel(true);
                yield break;
            }
            // Reached only after the probe succeeds; Destroy on a component reference removes that
            // component, not its GameObject.
            Destroy(TestPanel);

            yield return StartupFlow();
        }
        
        private IEnumerator StartupFlow()
        {
            // Written by each step's onComplete callback and checked right after that step, so a
            // failure in one step skips every later step and the hand-off.
            bool stepSuccess = true;

            yield return RunSafe(GetAppCommonConfig(),
                onError: () => { OpenReminderPanel(true); },
                onComplete: success => stepSuccess = success);
            if (!stepSuccess) yield break;

            yield return RunSafe(GetAppConfig(),
                onError: () => { OpenReminderPanel(true); },
                onComplete: success => stepSuccess = success);
            if (!stepSuccess) yield break;
            // Depends on GetAppConfig having already run, since that step is what sets
            // AppData.OpenLog.
            if (AppData.OpenLog)
            {
                _ = LogComponent.Instance;
            }
            
            // This is the last step before the hand-off, so a failed event post also blocks the
            // launch.
            yield return RunSafe(SendRecordByGuest(),
                onError: () => { OpenReminderPanel(true); },
                onComplete: success => stepSuccess = success);
            if (!stepSuccess) yield break;
            
            // 启动主流程hybridclr
            LoadHotUpdate.Launch();
        }

        /// <summary>
        /// Steps through the routine by hand because C# forbids yield return inside a try block
        /// that has a catch. Only MoveNext and Current sit inside the try, and each yielded value
        /// is passed on to Unity outside it.
        /// </summary>
        private IEnumerator RunSafe(IEnumerator routine, Action onError = null, Action<bool> onComplete = null)
        {
            var success = true;

            while (true)
            {
                object current;
                try
                {
                    // A normal end of the routine leaves success as true.
                    if (!routine.MoveNext()) break;
                    current = routine.Current;
                }
                catch (Exception e)
                {
                    // On an exception, onError runs here and onComplete(false) runs after the
                    // loop; the routine is never advanced again.
                    Debug.LogWarning($"Coroutine error: {e.Message}");
                    success = false;
                    onError?.Invoke();
                    break;
                }

                // Yielding outside the try lets Unity wait on the value, here a fixed-update step,
                // before the next MoveNext.
                yield return current;
            }

            // Called once per run, with false only when the routine threw.
            onComplete?.Invoke(success);
        }

        /// <summary>
        /// Serializes the message with LitJson into a UTF-8 JSON body, starts the request without
        /// waiting and returns it while it is still in flight. Callers poll isDone and dispose it
        /// through their using declarations.
        /// </summary>
        private UnityWebRequest WebNotice(string route, object msg, string method)
        {
            var request = new UnityWebRequest(route, method);
            request.SetRequestHeader("Content-Type", "application/json");
            var bodyJsonString = JsonMapper.ToJson(msg);
            var bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);

            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SendWebRequest();

            return request;
        }
        

        private IEnumerator SendRecordByGuest()
        {
            const string url = ServerUrl + RecordByGuest;
            // Value is the launch time formatted with the device's current culture, so its text
            // differs from one locale to another.
            using var webRequest = WebNotice(
                url, 
                new RecordGuestDto()
                {
                    DeviceId = AppData.ClientGuid,
                    Event = 0,
                    Value = LaunchTime.ToString(System.Globalization.CultureInfo.CurrentCulture)
                    
                },"POST");
            
            // The limit is 10 seconds of Time.time counted from the first poll, and it is checked
            // once per physics step while the request is still running.
            float timeoutDuration = 10f;
            float startTime = Time.time;
            WaitForFixedUpdate wait = new WaitForFixedUpdate();

            while (!webRequest.isDone)
            {
                // 超时
                if (Time.time - startTime > timeoutDuration)
                {
                    Debug.LogError("GetAppCommonConfig 请求超时");
                    throw new Exception("GetAppCommonConfig 请求超时");
                }
                
                yield return wait;
            }
   
            // Connection, protocol and data-processing failures all end here as an exception,
            // which RunSafe turns into a failed step.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                throw new Exception($"WebRequest [POST] error, url: {ServerUrl} route: {RecordByGuest}");
            }

            Debug.Log("SendRecordByGuest success");
        }

        /// <summary>
        /// Serialized as an empty JSON object, this gives the common-config POST a body.
        /// </summary>
        private class EmptyDto
        {
        }

        private class GetServerTimeResultDto
        {
            public DateTime Time { get; set; }
        }

        /// <summary>
        /// Property names must match the response's JSON keys for LitJson to fill them; the two
        /// per-platform minimum versions are read but never copied to AppData.
        /// </summary>
        private class GetAppCommonConfigResultDto
        {
            public string CurrentAppVersion { get; set; }
            public string MinimumAppVersion { get; set; }
            public string MinimumAppVersionForAndroid { get; set; }
            public string MinimumAppVersionForApple { get; set; }
            public DateTime Time { get; set; }
        }

        /// <summary>
        /// First network step, run before any per-environment config; it stores the current and
        /// minimum app versions and the server time.
        /// </summary>
        private IEnumerator GetAppCommonConfig()
        {
            const string url = ServerUrl + GetAppCommonConfigRoute;
            using var webRequest = WebNotice(
                url, 
                new EmptyDto(), "POST");
            
            float timeoutDuration = 10f;
            float startTime = Time.time;
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            
            
            while (!webRequest.isDone)
            {
                // 超时
                if (Time.time - startTime > timeoutDuration)
                {
                    Debug.LogWarning("GetAppCommonConfig 请求超时");
                    throw new Exception("GetAppCommonConfig 请求超时");
                }

                yield return wait;
            }

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                throw new Exception($"WebRequest [POST] error, url: {ServerUrl} route: {GetAppCommonConfigRoute}");
            }

            // A parse failure below is logged and rethrown, so the step fails and the AppData
            // fields keep their earlier values.
            var webText = webRequest.downloadHandler.text;
            try
            {
                var commonConfigResult = JsonMapper.ToObject<GetAppCommonConfigResultDto>(webText);
                Debug.Log($"GetAppVersion: CurrentAppVersion[{commonConfigResult.CurrentAppVersion}] " +
                          $"MinimumAppVersion[{commonConfigResult.MinimumAppVersion}] " +
                          $"Time[{commonConfigResult.Time}]");
                AppData.CurrentAppVersion = commonConfigResult.CurrentAppVersion;
                AppData.MinimumAppVersion = commonConfigResult.MinimumAppVersion;
                AppData.Time = commonConfigResult.Time;
            }
            catch (Exception e)
            {
                Debug.LogError("WebRequest JsonMapper.ToObject error. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// ServiceUrl is only logged; AppData.ApiUrls is set from the launcher address instead.
        /// </summary>
        private class GetAppConfigResultDto
        {
            public List<string> ServiceUrl { get; set; }
            public List<string> WebSocketUrl { get; set; }
            public string ResUrl { get; set; }
            public Dictionary<string, string> Packages { get; set; }
            public bool OpenLog { get; set; }
            public bool UploadLog { get; set; }
            public bool OpenCdk { get; set; }
        }

        /// <summary>
        /// Request body that identifies this client by environment, platform, app version and
        /// device guid.
        /// </summary>
        private class GetAppConfigDto
        {
            public string Environment { get; set; }
            public string Platform { get; set; }
            public string AppVersion { get; set; }
            public string ClientGuid { get; set; }
        }
        
        /// <summary>
        /// Public fields, not properties; LitJson serializes both, so the posted keys are DeviceId,
        /// Event and Value.
        /// </summary>
        public class RecordGuestDto
        {
            public string DeviceId;
            public int Event;
            public string Value;
        }
        
        /// <summary>
        /// Second step; it posts the client identity and fills the URL, package-version and
        /// feature-flag fields of AppData from the reply.
        /// </summary>
        private IEnumerator GetAppConfig()
        {
            const string url = ServerUrl + GetAppConfigRoute;
            
            using var webRequest = WebNotice(
                url,
                new GetAppConfigDto()
                {
                    Environment = AppData.GetEnv().ToLower(),
                    Platform = AppData.Platform,
                    AppVersion = Application.version,
                    ClientGuid = AppData.ClientGuid
                },
                UnityWebRequest.kHttpVerbPOST);
            
            float timeoutDuration = 10f;
            float startTime = Time.time;
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            
            while (!webRequest.isDone)
            {
                // 超时
                if (Time.time - startTime > timeoutDuration)
                {
                    Debug.LogError("GetAppCommonConfig 请求超时");
                    throw new Exception("GetAppCommonConfig 请求超时");
                }

                yield return wait;
            }

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                throw new Exception(
                    $"WebRequest [POST] error, url: {ServerUrl} route: {GetAppConfigRoute} ");
            }

            var webText = webRequest.downloadHandler.text;
            try
            {
                var webResult = JsonMapper.ToObject<GetAppConfigResultDto>(webText);
                // Aggregate builds the list in reverse, e.g. ["a","b","c"] logs "c,b,a". An empty
                // or null list, or a missing Packages key, throws here, before any AppData
                // assignment, and the catch below logs it and fails the step.
                Debug.Log($"GetConfig: ServiceUrl[{webResult.ServiceUrl.Aggregate((c, o) => o + "," + c)}] " +
                          $"WebSocketUrl[{webResult.WebSocketUrl.Aggregate((c, o) => o + "," + c)}] " +
                          $"ResUrl[{webResult.ResUrl}] " +
                          $"ResVersion[{webResult.Packages["MainPackage"]}] " +
                          $"VideoPackage[{webResult.Packages["VideoPackage"]}]" +
                          $"ConfigPackage[{webResult.Packages["ConfigPackage"]}]");
                // ApiUrls always holds just the single launcher base address.
                AppData.ApiUrls = new List<string>()
                {
                     ServerUrl 
                };
                AppData.WsUrls = webResult.WebSocketUrl;
                AppData.ResUrl = webResult.ResUrl;
                // Each of the three package keys must be present, although the log line above
                // would already have thrown without one.
                AppData.ResVersion = webResult.Packages["MainPackage"];
                AppData.VideoVersion = webResult.Packages["VideoPackage"];
                AppData.ConfigVersion = webResult.Packages["ConfigPackage"];
                // StartupFlow reads this flag right after this step to decide whether to touch
                // LogComponent.
                AppData.OpenLog = webResult.OpenLog;
                AppData.UploadLog = webResult.UploadLog;
                AppData.OpenCdk = webResult.OpenCdk;
            }
            catch (Exception e)
            {
                Debug.LogError("WebRequest JsonMapper.ToObject error. " + e.Message);
                throw;
            }
        }
        
        /// <summary>
        /// One switch for both showing and hiding, so the button's interactable state always
        /// matches the panel's visibility.
        /// </summary>
        private void OpenReminderPanel(bool value)
        {
            if (value)
            {
                // Stamps the local check time in the sortable "s" pattern, year first down to the
                // second.
                TxtTime.text = $"检测时间：{DateTime.Now:s}";
            }

            BtnConfirm.interactable = value;
            ReminderPanel.SetActive(value);
        }
        
        /// <summary>
        /// 获取Web页面内容
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>Web内容</returns>
        public static async Task<string> GetWebContent(string url)
        {
            // The using declaration disposes the request after the text has been read or the
            // exception thrown.
            using var www = UnityWebRequest.Get(url);
            www.SendWebRequest();

            while (!www.isDone)
            {
                // Polls every 20 ms with Task.Delay rather than a coroutine, so any async caller
                // can await it outside the start-up flow.
                await Task.Delay(20);
            }

            switch (www.result)
            {
                case UnityWebRequest.Result.InProgress:
                case UnityWebRequest.Result.Success:
                    return www.downloadHandler.text;
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                case UnityWebRequest.Result.DataProcessingError:
                default:
                    // Every failure kind ends here, and the exception carries the URL; callers
                    // must catch it themselves.
                    throw new Exception("GetWebContent error, url: " + url);
            }
        }
    }
}
