// Stand-in for YooAsset's operations and handles: IEnumerators that wait until the work is done;
// the work runs as a coroutine on YooAssets' driver object, as YooAsset's own update does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace YooAsset
{
    public class AsyncOperationBase : IEnumerator
    {
        public EOperationStatus Status { get; private set; } = EOperationStatus.None;
        public string Error { get; private set; }
        public bool IsDone => Status is EOperationStatus.Succeed or EOperationStatus.Failed;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
        object IEnumerator.Current => null;

        internal T Start<T>(IEnumerator work) where T : AsyncOperationBase
        {
            Status = EOperationStatus.Processing;
            YooAssets.Driver.StartCoroutine(Run(work));
            return (T)this;
        }

        internal void Fail(string error)
        {
            if (IsDone) return;
            Error = error;
            Status = EOperationStatus.Failed;
        }

        /// <summary>An exception in the work fails the operation instead of leaving it waiting.</summary>
        private IEnumerator Run(IEnumerator work)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!work.MoveNext()) break;
                    current = work.Current;
                }
                catch (Exception e)
                {
                    Fail(e.Message);
                    yield break;
                }
                yield return current;
            }
            if (!IsDone) Status = EOperationStatus.Succeed;
        }
    }

    public class InitializationOperation : AsyncOperationBase { }
    public class UpdatePackageManifestOperation : AsyncOperationBase { }
    public class ClearCacheFilesOperation : AsyncOperationBase { }
    public class DestroyOperation : AsyncOperationBase { }
    public class UnloadAllAssetsOperation : AsyncOperationBase { }
    public class UnloadUnusedAssetsOperation : AsyncOperationBase { }
    public class SceneHandle : AsyncOperationBase { }

    public class RequestPackageVersionOperation : AsyncOperationBase
    {
        public string PackageVersion { get; internal set; }
    }

    public class AssetHandle : AsyncOperationBase
    {
        public UnityEngine.Object AssetObject { get; internal set; }
    }

    /// <summary>Fetches the files that neither the cache nor the built-in folder holds, into the cache.</summary>
    public class ResourceDownloaderOperation : AsyncOperationBase
    {
        private readonly ResourcePackage _package;
        private readonly List<ManifestEntry> _files;
        private readonly int _maxConcurrent, _retry;
        private bool _cancelled;
        public string PackageName => _package.PackageName;
        public int TotalDownloadCount => _files.Count;
        public long TotalDownloadBytes { get; }
        public Action<DownloaderFinishData> DownloadFinishCallback { get; set; }
        public Action<DownloadErrorData> DownloadErrorCallback { get; set; }
        public Action<DownloadUpdateData> DownloadUpdateCallback { get; set; }
        public Action<DownloadFileData> DownloadFileBeginCallback { get; set; }

        internal ResourceDownloaderOperation(ResourcePackage package, List<ManifestEntry> files, int maxConcurrent, int retry)
        {
            _package = package;
            _files = files;
            _maxConcurrent = Math.Max(1, maxConcurrent);
            _retry = retry;
            foreach (var f in files) TotalDownloadBytes += f.size;
        }

        public void BeginDownload()
        {
            if (Status == EOperationStatus.None) Start<ResourceDownloaderOperation>(Download());
        }

        public void CancelDownload()
        {
            _cancelled = true;
            Fail("download cancelled");
        }

        private IEnumerator Download()
        {
            var queue = new Queue<ManifestEntry>(_files);
            int running = 0, count = 0, failed = 0;
            long bytes = 0;
            while (queue.Count > 0 || running > 0)
            {
                if (_cancelled) yield break;
                while (running < _maxConcurrent && queue.Count > 0)
                {
                    running++;
                    var entry = queue.Dequeue();
                    YooAssets.Driver.StartCoroutine(DownloadFile(entry, ok =>
                    {
                        running--;
                        if (!ok) { failed++; return; }
                        count++;
                        bytes += entry.size;
                        DownloadUpdateCallback?.Invoke(new DownloadUpdateData
                        {
                            PackageName = PackageName, TotalDownloadCount = TotalDownloadCount, CurrentDownloadCount = count,
                            TotalDownloadBytes = TotalDownloadBytes, CurrentDownloadBytes = bytes,
                        });
                    }));
                }
                yield return null;
            }
            if (failed > 0) Fail($"{failed} file(s) failed to download");
            DownloadFinishCallback?.Invoke(new DownloaderFinishData { PackageName = PackageName, Succeed = failed == 0 });
        }

        private IEnumerator DownloadFile(ManifestEntry entry, Action<bool> done)
        {
            DownloadFileBeginCallback?.Invoke(new DownloadFileData { PackageName = PackageName, FileName = entry.file, FileSize = entry.size });
            string error = null;
            for (var attempt = 0; attempt <= _retry && !_cancelled; attempt++)
            {
                var remote = _package.cache.remote;
                using var request = UnityWebRequest.Get(attempt == 0 ? remote.GetRemoteMainURL(entry.file) : remote.GetRemoteFallbackURL(entry.file));
                yield return request.SendWebRequest();
                // Only the byte count is checked here; YooAsset also verifies each downloaded
                // file's CRC before keeping it.
                error = request.result != UnityWebRequest.Result.Success ? request.error
                    : request.downloadHandler.data.Length != entry.size ? $"size {request.downloadHandler.data.Length}, expected {entry.size}" : null;
                if (error != null) continue;
                if (_cancelled) break;
                var path = _package.PathIn(_package.cache, entry.file);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, request.downloadHandler.data);
                break;
            }
            if (_cancelled) yield break;
            if (error != null)
                DownloadErrorCallback?.Invoke(new DownloadErrorData { PackageName = PackageName, FileName = entry.file, ErrorInfo = error });
            done(error == null);
        }
    }
}
