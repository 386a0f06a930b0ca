/*
 * Writes Unity log messages of each session to a file under persistentDataPath/log, dropping a
 * repeat of the same message that arrives within 1.5 seconds, and can zip the log files and upload
 * them. OnAwake prunes old files, names this session's file, subscribes HandleLog to
 * Application.logMessageReceived and then logs a startup header, which comes back through
 * HandleLog into the file. HandleLog and CleanOldLogKeys share the timestamp dictionary. UploadZip
 * is a coroutine; after a successful upload it deletes the older log files but keeps the one still
 * being written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Scripts.Main.Tools;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;

namespace Game.Scripts.Main.Component
{
    public class LogComponent : UnitySingleton<LogComponent>
    {
        private string _logDir;
        /// <summary>
        /// Path of this session's file; HandleLog appends to it and UploadZip's cleanup skips it.
        /// </summary>
        private string _logPath;

        /// <summary>
        /// Maps "type|condition|stacktrace" to the realtime at which that message was last written.
        /// </summary>
        private readonly Dictionary<string, float> _logTimestamps = new();
        private const    float                     LogSuppressInterval = 1.5f;

        const float CleanInterval = 10f;
        /// <summary>
        /// Starts at 0, so the first pruning happens on the first log after realtime passes 10
        /// seconds.
        /// </summary>
        private float _lastCleanTime;

        const string ServerUrl       = "https://api.logservice.example";
        const string UploadLogZipRoute = "/Api/EventLog/UploadLogZip";
        const string DebugRoute        = "/Api/EventLog/Debug";
        
        /// <summary>
        /// False means the object goes away with its scene, and OnDestroy then unsubscribes.
        /// </summary>
        protected override bool IsDontDestroyOnLoad => false;
        
        protected override void OnAwake()
        {
            _logDir = Path.Combine(Application.persistentDataPath, "log");
            if (!Directory.Exists(_logDir))
            {
                Directory.CreateDirectory(_logDir);
            }
            // Pruning runs before this session's file exists, so up to 3 older files plus the new
            // one remain.
            CleanupOldLogs(_logDir, 3);
            // The GUID in "N" format is 32 hex digits with no separators, which keeps names
            // distinct when two sessions start in the same second.
            _logPath = Path.Combine(_logDir, $"{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}.log");
            Debug.Log(_logPath);
            // Subscribing before GameStart puts the header in the file; the path logged just above
            // comes before subscription and is not written.
            Application.logMessageReceived += HandleLog;
            GameStart();
        }

        /// <summary>
        /// 保留指定数量的日志文件，删除最旧的文件
        /// </summary>
        private void CleanupOldLogs(string directory, int maxFiles = 3)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            
            // 获取目录下所有日志文件，按创建时间排序
            var logFiles = new DirectoryInfo(directory)
                .GetFiles("*.log")
                .OrderByDescending(f => f.CreationTimeUtc) // 降序排序
                .ToList();

            // 如果文件数量超过限制
            if (logFiles.Count > maxFiles)
            {
                // 删除最旧的文件（超出数量的部分）
                foreach (var file in logFiles.Skip(maxFiles))
                {
                    // Each delete has its own try so one locked file does not stop the rest;
                    // HandleLog is not yet subscribed here, so the warning stays out of the file.
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"无法删除旧日志文件: {file.Name}, 错误: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Aggregate with no seed needs ApiUrls and WsUrls to hold at least one item; ["a","b"]
        /// becomes "a,b".
        /// </summary>
        void GameStart()
        {
            Debug.Log(
                $"GameStart...\n" +
                $"ClientGuid: {AppData.ClientGuid} \n" +
                $"AppVersion: {Application.version} \n" +
                $"ApiUrls: {AppData.ApiUrls.Aggregate((o,c) => o + "," + c)} \n" +
                $"WsUrls: {AppData.WsUrls.Aggregate((o,c) => o + "," + c)} \n" +
                $"ResUrl: {AppData.ResUrl} \n" +
                $"ResVersion: {AppData.ResVersion} \n" +
                $"VideoVersion: {AppData.VideoVersion} \n" +
                $"OpenLog: {AppData.OpenLog} \n" +
                $"UploadLog: {AppData.UploadLog} \n" +
                $"DeviceModel: {AppData.DeviceModel} \n" +
                $"DeviceType: {AppData.DeviceType} \n" +
                $"DeviceName: {AppData.DeviceName} \n" +
                $"SystemMemorySize: {AppData.SystemMemorySize} \n" +
                $"OperatingSystem: {AppData.OperatingSystem} \n" +
                $"Time: {DateTime.Now}");
        }

        void HandleLog(string condition, string stacktrace, LogType type)
        {
            // Failures are swallowed so a failing write never raises out of the log callback.
            try
            {
                // 定时清理过期条目，避免泄漏
                float now = Time.realtimeSinceStartup;
                // Pruning is driven only by incoming logs, at most once per 10 seconds.
                if (now - _lastCleanTime > CleanInterval)
                {
                    CleanOldLogKeys(now);
                    _lastCleanTime = now;
                }
            
                // 去重逻辑：1.5s内相同日志不再重复写入
                string key = $"{type}|{condition}|{stacktrace}";
                if (_logTimestamps.TryGetValue(key, out float lastTime))
                {
                    if (now - lastTime < LogSuppressInterval)
                        return;
                }
                // The time is refreshed only when a line is written: a message repeated each
                // second is written at 0s, skipped at 1s (1 < 1.5), written at 2s, skipped at 3s.
                _logTimestamps[key] = now;

                // Opening in append mode for each message creates the file if needed and leaves
                // every line on disk once the call returns.
                using (StreamWriter writer = new StreamWriter(_logPath, true))
                {
                    writer.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {type}: {condition}");
                    // Log, Warning and Assert entries get only the header line.
                    if (type == LogType.Exception || type == LogType.Error)
                    {
                        writer.WriteLine(stacktrace);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keys are collected with ToList first because removing from a dictionary while
        /// enumerating it throws; anything older than 3 seconds would be written again anyway, so
        /// suppression is unchanged.
        /// </summary>
        void CleanOldLogKeys(float now)
        {
            // 创建临时安全的移除列表
            var keysToRemove = _logTimestamps
                .Where(kv => now - kv.Value > LogSuppressInterval * 2)
                .Select(kv => kv.Key)
                .ToList();
    
            foreach (var key in keysToRemove)
            {
                _logTimestamps.Remove(key);
            }
        }

        public string GetLogZipName()
        {
            // Local time plus the client GUID, with a .zip extension so the zip is never picked up
            // as a log file.
            return $"{DateTime.Now:yyyyMMdd_HHmmss}_{AppData.ClientGuid}.zip";
        }

        /// <summary>
        /// Run with StartCoroutine; onFail follows a zip or request failure, onComplete follows a
        /// successful upload and the old-log deletion.
        /// </summary>
        public IEnumerator UploadZip(string fileName, Action onComplete, Action onFail)
        {
            // Returns without calling either callback. A zip failure below calls onFail.
            if (!Directory.Exists(_logDir))
            {
                yield break;
            }
            
            // Snapshot taken once; it includes the current session's file, and files created later
            // are neither zipped nor deleted.
            string[] logFiles = Directory.GetFiles(_logDir, "*.log");
            string zipPath = Path.Combine(_logDir, fileName);
            
            // 压缩日志文件
            try
            {
                Debug.Log($"开始压缩日志: {zipPath}");
                // File.Create replaces an existing zip of the same name.
                using (FileStream fs = File.Create(zipPath))
                using (ZipOutputStream zipStream = new ZipOutputStream(fs))
                {
                    foreach (var logFile in logFiles)
                    {
                        byte[] bytes = File.ReadAllBytes(logFile);
                        // Entries use the bare file name and take their size from the bytes read.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(logFile))
                        {
                            DateTime = DateTime.Now,
                            Size = bytes.Length
                        };
                        zipStream.PutNextEntry(entry);
                        zipStream.Write(bytes, 0, bytes.Length);
                    }
                    zipStream.Finish(); // 必须调用
                    Debug.Log($"日志已压缩为: {zipPath}");
                }
            }
            catch (Exception e) // 捕获最高级别异常
            {
                Debug.LogError($"压缩日志时出错：{e.Message}");
                onFail?.Invoke();
                yield break;
            }

            // 读取压缩文件
            byte[] data = File.ReadAllBytes(zipPath);

            // 上传文件
            WWWForm form = new WWWForm();
            // Sent as form field "media" with fileName as the upload name.
            form.AddBinaryData("media", data, fileName, "application/zip");
            
            using UnityWebRequest request = UnityWebRequest.Post(ServerUrl + UploadLogZipRoute, form);
            // The coroutine resumes only once the request has finished.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("上传成功: " + request.downloadHandler.text);

                foreach (var logFile in logFiles)
                {
                    // The current file is still appended to by HandleLog, so it is kept.
                    if (logFile == _logPath)
                    {
                        continue;
                    }
                    Debug.Log("开始清理历史日志， Path: " + logFile);
                    File.Delete(logFile);
                }
                onComplete?.Invoke();
            }
            else
            {
                Debug.LogError("上传失败: " + request.error);
                onFail?.Invoke();
            }
            
            Debug.Log($"开始清理日志压缩包: {zipPath}");
            // Reached after both a successful and a failed upload.
            File.Delete(zipPath);
        }

        private void OnApplicationQuit()
        {
            // Removing a handler that is not attached does nothing, so running this and OnDestroy
            // is harmless.
            Application.logMessageReceived -= HandleLog;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= HandleLog;
        }
    }
}
