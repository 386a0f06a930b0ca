/*
 * Drives the launcher scene from LaunchScene.Build through its startup chain against the server.
 * It checks the path that reaches launch, the reminder panel shown when the server or the network
 * is missing, and what a config that cannot be mapped leaves behind. A pass is judged by
 * VersionInfo appearing. A stop is judged by the reminder panel, by no records.jsonl on the server
 * and by AppData left unchanged.
 */
using System.IO;
using System.Text.Json.Nodes;
using Example;
using Game.Scripts.Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LaunchFlowTests : Harness
    {
        /// <summary>
        /// The tests take the appearance of VersionInfo as the sign that launch was reached.
        /// </summary>
        private static bool Launched() => GameObject.Find("VersionInfo") != null;

        [Fact]
        public void StartReachesLaunchWithTheServersConfigAndTheRecordStored()
        {
            StartServer();
            var scene = LaunchScene.Build();
            Run(Launched);

            Assert.False(scene.GameLaunch.TestPanel);
            // These are the values in the server's default settings.json. The record written to
            // Data must carry this client's Guid and event 0.
            Assert.Equal("https://cdn.launcher-service.example", AppData.ResUrl);
            Assert.Equal("1.0.0", AppData.ResVersion);
            Assert.Equal("1", AppData.ConfigVersion);
            Assert.Equal("1.0.0", AppData.MinimumAppVersion);
            Assert.Equal(new[] { "https://api.launcher-service.example" }, AppData.ApiUrls);
            var record = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "records.jsonl")))!;
            Assert.Equal(AppData.ClientGuid, record["DeviceId"]!.GetValue<string>());
            Assert.Equal(0, record["Event"]!.GetValue<int>());
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "log"), "*.log"));
        }

        [Fact]
        public void ReminderShowsWhileTheServerIsDownAndConfirmRetries()
        {
            var scene = LaunchScene.Build();
            // No server has been started yet, so the first request fails and the reminder comes
            // up.
            Run(() => scene.ReminderPanel.activeSelf);
            Assert.StartsWith("检测时间：", GameObject.Find("TxtTime").GetComponent<TextMeshProUGUI>().text);
            Assert.True(GameObject.Find("BtnConfirm").GetComponent<Button>().interactable);

            StartServer();
            // Confirm hides the panel at once and runs the chain again, and this time it reaches
            // the server.
            PlayerLoop.Command("click BtnConfirm");
            Assert.False(scene.ReminderPanel.activeSelf);
            Run(Launched);
        }

        [Fact]
        public void NoNetworkShowsTheReminderWithoutAsking()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            StartServer();
            var scene = LaunchScene.Build();
            // One frame is enough here: the reminder is already up, and the server holds no
            // record.
            PlayerLoop.Frame();
            Assert.True(scene.ReminderPanel.activeSelf);
            Assert.False(File.Exists(Path.Combine(Data, "records.jsonl")));
        }

        [Fact]
        public void ConfigThatFailsToParseKeepsAppDataAndStopsAtTheReminder()
        {
            // With Packages removed from the debug section the config cannot be mapped. The ResUrl
            // set beforehand must survive that failure.
            StartServer(s => s["AppConfig"]!["debug"]!.AsObject().Remove("Packages"));
            AppData.ResUrl = "https://kept.example";
            var scene = LaunchScene.Build();
            Run(() => scene.ReminderPanel.activeSelf);
            Assert.Equal("https://kept.example", AppData.ResUrl);
            Assert.Contains(Logs, l => l.StartsWith("WebRequest JsonMapper.ToObject error."));

            StopServer();
            // A second, different break: MinimumAppVersion becomes an array, and it is reached by
            // confirming against the restarted server.
            StartServer(s => s["Common"]!["MinimumAppVersion"] = new JsonArray());
            PlayerLoop.Command("click BtnConfirm");
            Run(() => scene.ReminderPanel.activeSelf);
            Assert.False(File.Exists(Path.Combine(Data, "records.jsonl")));
            Assert.False(Launched());
        }

        [Fact]
        public void UnknownEnvironmentIsAnErrorThatStopsTheChain()
        {
            // With the whole debug section removed, the chain stops at the reminder and never
            // writes a record.
            StartServer(s => s["AppConfig"]!.AsObject().Remove("debug"));
            var scene = LaunchScene.Build();
            Run(() => scene.ReminderPanel.activeSelf);
            Assert.False(File.Exists(Path.Combine(Data, "records.jsonl")));
            Assert.False(Launched());
        }

        [Fact]
        public void GetWebContentFaultsOnAnErrorStatus()
        {
            StartServer();
            // The CDN does not hold this path, so the task must fault instead of completing with
            // content.
            var missing = GameLaunch.GetWebContent("https://cdn.launcher-service.example/missing.txt");
            Run(() => missing.IsCompleted);
            Assert.True(missing.IsFaulted);
        }
    }
}
