// Stand-in for YooAsset's ResourcePackage and YooAssets: reads a package's version, manifest and
// files from the built-in folder, the cache, the editor's project folder or the remote server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace YooAsset
{
    internal class ManifestEntry
    {
        public string location, file;
        public long size;
    }

    public class ResourcePackage
    {
        private const string SimulateVersion = "Simulate";
        internal FileSystemParameters buildin, cache, editor, webServer, webRemote;
        private Dictionary<string, ManifestEntry> _manifest = new();
        public string PackageName { get; }

        internal ResourcePackage(string name) => PackageName = name;

        public override string ToString() => $"ResourcePackage {PackageName}";

        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            buildin = cache = editor = webServer = webRemote = null;
            switch (parameters)
            {
                case EditorSimulateModeParameters p: editor = p.EditorFileSystemParameters; break;
                case OfflinePlayModeParameters p: buildin = p.BuildinFileSystemParameters; break;
                case HostPlayModeParameters p: (buildin, cache) = (p.BuildinFileSystemParameters, p.CacheFileSystemParameters); break;
                case WebPlayModeParameters p: (webServer, webRemote) = (p.WebServerFileSystemParameters, p.WebRemoteFileSystemParameters); break;
            }
            return new InitializationOperation().Start<InitializationOperation>(Nothing());
        }

        private static IEnumerator Nothing()
        {
            yield break;
        }

        /// <summary>Where a file of this package lies in a file system on disk.</summary>
        internal string PathIn(FileSystemParameters fs, string file) => fs.kind switch
        {
            FileSystemParameters.Kind.Editor => Path.Combine(fs.root, file),
            FileSystemParameters.Kind.Cache => Path.Combine(Application.persistentDataPath, "yoo", PackageName, file),
            _ => Path.Combine(Application.streamingAssetsPath, "yoo", PackageName, file),
        };

        /// <summary>The file's path in that file system when it is there (at that size, if given), else null.</summary>
        private string LocalPath(FileSystemParameters fs, string file, long size = -1)
        {
            var path = fs == null ? null : PathIn(fs, file);
            return path != null && File.Exists(path) && (size < 0 || new FileInfo(path).Length == size) ? path : null;
        }

        private byte[] ReadLocal(FileSystemParameters fs, string file, long size = -1) =>
            LocalPath(fs, file, size) is { } path ? File.ReadAllBytes(path) : null;

        /// <summary>
        /// An asset (size given) is read from the editor folder, the cache or the built-in folder,
        /// else from the web remote; a version or manifest from the remote server when there is
        /// one (Web falls back to the web server), else from the built-in folder.
        /// </summary>
        private IEnumerator Read(string file, Action<byte[]> found, long size = -1)
        {
            var isAsset = size >= 0;
            var local = isAsset ? ReadLocal(editor, file, size) ?? ReadLocal(cache, file, size) ?? ReadLocal(buildin, file, size) : null;
            var remote = webRemote?.remote ?? (isAsset ? null : cache?.remote);
            if (local == null && remote != null)
            {
                foreach (var url in new[] { remote.GetRemoteMainURL(file), remote.GetRemoteFallbackURL(file) })
                {
                    using var request = UnityWebRequest.Get(url);
                    yield return request.SendWebRequest();
                    if (request.result != UnityWebRequest.Result.Success) continue;
                    found(request.downloadHandler.data);
                    yield break;
                }
            }
            found(local ?? ReadLocal(webServer, file, size) ?? (remote == null ? ReadLocal(buildin, file) : null)
                  ?? throw new FileNotFoundException($"{PackageName}: {file} not found"));
        }

        public RequestPackageVersionOperation RequestPackageVersionAsync()
        {
            var op = new RequestPackageVersionOperation();
            return op.Start<RequestPackageVersionOperation>(editor != null
                ? Set(() => op.PackageVersion = SimulateVersion)
                : Read(PackageName + ".version", data => op.PackageVersion = System.Text.Encoding.UTF8.GetString(data).Trim()));
        }

        private static IEnumerator Set(Action action)
        {
            action();
            yield break;
        }

        public UpdatePackageManifestOperation UpdatePackageManifestAsync(string packageVersion)
        {
            var op = new UpdatePackageManifestOperation();
            if (editor != null) return op.Start<UpdatePackageManifestOperation>(Set(() => _manifest = Directory
                .EnumerateFiles(editor.root, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(editor.root, f).Replace('\\', '/'))
                .ToDictionary(f => f.Contains('.') ? f[..f.LastIndexOf('.')] : f,
                    f => new ManifestEntry { location = f, file = f, size = new FileInfo(Path.Combine(editor.root, f)).Length })));
            return op.Start<UpdatePackageManifestOperation>(Read($"{PackageName}_{packageVersion}.manifest", data => _manifest =
                System.Text.Encoding.UTF8.GetString(data).Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.TrimEnd('\r').Split('\t'))
                    .ToDictionary(p => p[0], p => new ManifestEntry { location = p[0], file = p[1], size = long.Parse(p[2]) })));
        }

        /// <summary>The manifest's files that neither the cache nor the built-in folder holds at that size.</summary>
        public ResourceDownloaderOperation CreateResourceDownloader(int downloadingMaxNumber, int failedTryAgain)
        {
            var missing = cache == null ? new List<ManifestEntry>() : _manifest.Values
                .Where(e => LocalPath(cache, e.file, e.size) == null && LocalPath(buildin, e.file, e.size) == null).ToList();
            return new ResourceDownloaderOperation(this, missing, downloadingMaxNumber, failedTryAgain);
        }

        /// <summary>Deletes the cached files that the manifest no longer lists.</summary>
        public ClearCacheFilesOperation ClearCacheFilesAsync(EFileClearMode clearMode)
        {
            // clearMode is ignored in this stub, which always deletes the unlisted cache files.
            // YooAsset chooses what to clear by the mode.
            return new ClearCacheFilesOperation().Start<ClearCacheFilesOperation>(Set(() =>
            {
                if (cache == null || !Directory.Exists(PathIn(cache, ""))) return;
                var listed = _manifest.Values.Select(e => e.file).ToHashSet();
                foreach (var f in Directory.GetFiles(PathIn(cache, "")))
                    if (!listed.Contains(Path.GetFileName(f))) File.Delete(f);
            }));
        }

        /// <summary>
        /// Whatever T asks for, this stub returns a TextAsset holding the file's bytes. YooAsset
        /// loads an asset of type T from its bundle.
        /// </summary>
        public AssetHandle LoadAssetAsync<T>(string location) where T : UnityEngine.Object
        {
            var handle = new AssetHandle();
            if (!_manifest.TryGetValue(location, out var entry))
                return handle.Start<AssetHandle>(Set(() => handle.Fail($"{PackageName}: no asset at {location}")));
            return handle.Start<AssetHandle>(Read(entry.file, data =>
                handle.AssetObject = new TextAsset { name = Path.GetFileNameWithoutExtension(entry.file), bytes = data }, entry.size));
        }

        /// <summary>Loads the scene by the engine's SceneManager under the location's file name.</summary>
        public SceneHandle LoadSceneAsync(string location, LoadSceneMode sceneMode, LocalPhysicsMode physicsMode, bool suspendLoad)
        {
            // This stub loads the scene at once through SceneManager.LoadScene and ignores
            // physicsMode and suspendLoad. YooAsset loads the scene asynchronously and holds
            // activation when suspendLoad is true.
            var handle = new SceneHandle();
            return handle.Start<SceneHandle>(Set(() =>
            {
                if (!_manifest.ContainsKey(location)) handle.Fail($"{PackageName}: no scene at {location}");
                else SceneManager.LoadScene(Path.GetFileName(location), sceneMode);
            }));
        }

        /// <summary>
        /// Both unload calls finish without releasing anything in this stub, unlike YooAsset, which
        /// releases loaded assets.
        /// </summary>
        public UnloadAllAssetsOperation UnloadAllAssetsAsync() => new UnloadAllAssetsOperation().Start<UnloadAllAssetsOperation>(Nothing());
        public UnloadUnusedAssetsOperation UnloadUnusedAssetsAsync() => new UnloadUnusedAssetsOperation().Start<UnloadUnusedAssetsOperation>(Nothing());

        public DestroyOperation DestroyAsync() => new DestroyOperation().Start<DestroyOperation>(Set(() =>
        {
            _manifest = new Dictionary<string, ManifestEntry>();
            buildin = cache = editor = webServer = webRemote = null;
        }));
    }

    public static class YooAssets
    {
        private static readonly Dictionary<string, ResourcePackage> Packages = new();
        private static MonoBehaviour _driver;
        public static bool Initialized { get; private set; }

        /// <summary>The object whose coroutines run the operations; made again if it is gone.</summary>
        internal static MonoBehaviour Driver
        {
            get
            {
                if (_driver) return _driver;
                var go = new GameObject("[YooAssets]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                return _driver = go.AddComponent<MonoBehaviour>();
            }
        }

        public static void Initialize() => Initialized = true;
        public static ResourcePackage TryGetPackage(string packageName) => Packages.GetValueOrDefault(packageName);
        public static ResourcePackage GetPackage(string packageName) => TryGetPackage(packageName) ?? throw new Exception($"package {packageName} not found");
        /// <summary>
        /// A second package of the same name replaces the first here, whereas YooAsset throws when
        /// the package already exists.
        /// </summary>
        public static ResourcePackage CreatePackage(string packageName) => Packages[packageName] = new ResourcePackage(packageName);
        /// <summary>
        /// This is empty in the stub, so no default package is ever set. In YooAsset it makes the
        /// package the one that the static YooAssets load calls use.
        /// </summary>
        public static void SetDefaultPackage(ResourcePackage package) { }
        public static bool RemovePackage(string packageName) => Packages.Remove(packageName);
    }
}
