// Stand-in for YooAsset's settings types: play modes, file system parameters, remote services.
// A package is laid out as <Package>.version, <Package>_<version>.manifest and its files (README).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace YooAsset
{
    public enum EPlayMode { EditorSimulateMode, OfflinePlayMode, HostPlayMode, WebPlayMode }
    public enum EOperationStatus { None, Processing, Succeed, Failed }
    /// <summary>
    /// Only one clear mode is defined here, while YooAsset defines several.
    /// </summary>
    public enum EFileClearMode { ClearUnusedBundleFiles = 1 }

    public interface IRemoteServices
    {
        string GetRemoteMainURL(string fileName);
        string GetRemoteFallbackURL(string fileName);
    }

    public static class FileSystemParametersDefine
    {
        /// <summary>File names here always keep their extension, so this asks for nothing more.</summary>
        public const string APPEND_FILE_EXTENSION = "APPEND_FILE_EXTENSION";
    }

    public class FileSystemParameters
    {
        internal enum Kind { Editor, Buildin, Cache, WebServer, WebRemote }
        internal Kind kind;
        internal string root;
        internal IRemoteServices remote;
        internal readonly Dictionary<string, object> parameters = new();

        /// <summary>
        /// The stub stores parameters, but its file reading never looks at them. In YooAsset they
        /// configure the file system.
        /// </summary>
        public void AddParameter(string name, object value) => parameters[name] = value;

        public static FileSystemParameters CreateDefaultEditorFileSystemParameters(string packageRoot) =>
            new() { kind = Kind.Editor, root = packageRoot };
        public static FileSystemParameters CreateDefaultBuildinFileSystemParameters() => new() { kind = Kind.Buildin };
        public static FileSystemParameters CreateDefaultCacheFileSystemParameters(IRemoteServices remoteServices) =>
            new() { kind = Kind.Cache, remote = remoteServices };
        public static FileSystemParameters CreateDefaultWebServerFileSystemParameters() => new() { kind = Kind.WebServer };
        public static FileSystemParameters CreateDefaultWebRemoteFileSystemParameters(IRemoteServices remoteServices) =>
            new() { kind = Kind.WebRemote, remote = remoteServices };
    }

    public abstract class InitializeParameters { }

    public class EditorSimulateModeParameters : InitializeParameters
    {
        public FileSystemParameters EditorFileSystemParameters;
    }

    public class OfflinePlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
    }

    public class HostPlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
        public FileSystemParameters CacheFileSystemParameters;
    }

    public class WebPlayModeParameters : InitializeParameters
    {
        public FileSystemParameters WebServerFileSystemParameters;
        public FileSystemParameters WebRemoteFileSystemParameters;
    }

    public class SimulateBuildResult
    {
        public string PackageRootDirectory;
    }

    /// <summary>
    /// SimulateBuild ignores packageName and builds no simulated manifest, unlike YooAsset's; it
    /// only returns the project folder.
    /// </summary>
    public static class EditorSimulateModeHelper
    {
        /// <summary>The project folder, above Application.dataPath: every file below it is an asset.</summary>
        public static SimulateBuildResult SimulateBuild(string packageName) =>
            new() { PackageRootDirectory = Path.GetDirectoryName(Path.GetFullPath(Application.dataPath).TrimEnd('/', '\\')) };
    }

    public struct DownloadFileData
    {
        public string PackageName;
        public string FileName;
        public long FileSize;
    }

    public struct DownloadUpdateData
    {
        public string PackageName;
        public int TotalDownloadCount;
        public int CurrentDownloadCount;
        public long TotalDownloadBytes;
        public long CurrentDownloadBytes;
    }

    public struct DownloadErrorData
    {
        public string PackageName;
        public string FileName;
        public string ErrorInfo;
    }

    public struct DownloaderFinishData
    {
        public string PackageName;
        public bool Succeed;
    }
}
