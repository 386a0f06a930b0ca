// The host: sets what the Unity player would (folders, version, play mode), builds the launch
// scene and runs the player loop on a user's input.
// Usage: Example [offline|host|web|editor] [work folder] [resources folder]
using System;
using System.IO;
using Example;
using Game.Scripts.Main;
using UnityEngine;
using YooAsset;

var mode = args.Length > 0 ? args[0] : "offline";
var work = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine("example", ".run"));
Resources.Folder = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine("src", "Resources"));
Application.persistentDataPath = Path.Combine(work, "persistent");
Application.streamingAssetsPath = Path.Combine(work, "StreamingAssets");
Application.dataPath = Path.Combine(work, "project", "Assets");
Application.version = "1.0.0";
Application.productName = "Launcher";
Application.isEditor = mode == "editor";
YooUpdateManager.mPlayMode = mode switch
{
    "host" => EPlayMode.HostPlayMode,
    "web" => EPlayMode.WebPlayMode,
    "editor" => EPlayMode.EditorSimulateMode,
    _ => EPlayMode.OfflinePlayMode,
};
Console.WriteLine($"launcher in {mode} mode; type click NAME, key NAME, show or quit");
LaunchScene.Build();
PlayerLoop.Run(Console.In);
