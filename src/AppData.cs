using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Scripts.Main
{
    /// <summary>
    /// Values shared by the launch steps: the device's id and facts, and what the configuration
    /// server answered (set by GameLaunch). Values start empty until the server fills them.
    /// </summary>
    public static class AppData
    {
        private const string ClientGuidKey = "ClientGuid";

        /// <summary>
        /// Made once and kept in PlayerPrefs, so the same device keeps the same id.
        /// </summary>
        public static string ClientGuid
        {
            get
            {
                if (!PlayerPrefs.HasKey(ClientGuidKey))
                {
                    PlayerPrefs.SetString(ClientGuidKey, Guid.NewGuid().ToString("N"));
                }
                return PlayerPrefs.GetString(ClientGuidKey);
            }
        }

        public static List<string> ApiUrls { get; set; }
        public static List<string> WsUrls { get; set; }
        public static string ResUrl { get; set; }
        public static string ResVersion { get; set; }
        public static string VideoVersion { get; set; }
        public static string ConfigVersion { get; set; }

        /// <summary>
        /// The common package's version folder, which the server sends as ConfigVersion.
        /// </summary>
        public static string Production => ConfigVersion;
        public static bool OpenLog { get; set; }
        public static bool UploadLog { get; set; }
        public static bool OpenCdk { get; set; }
        public static string CurrentAppVersion { get; set; }
        public static string MinimumAppVersion { get; set; }
        public static DateTime Time { get; set; }

        public static string Platform => YooUpdateManager.Platform;
        public static string DeviceModel => SystemInfo.deviceModel;
        public static DeviceType DeviceType => SystemInfo.deviceType;
        public static string DeviceName => SystemInfo.deviceName;
        public static int SystemMemorySize => SystemInfo.systemMemorySize;
        public static string OperatingSystem => SystemInfo.operatingSystem;

        public static string GetEnv()
        {
#if DEBUG
            return "Debug";
#else
            return "Release";
#endif
        }
    }
}
