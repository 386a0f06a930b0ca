// Stand-in for the game's servers (not their code): answers the launcher's routes from
// settings.json, keeps event records and uploaded logs in its data folder, and serves the CDN's
// files from its content folder.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    public static class Servers
    {
        private static readonly object RecordLock = new();

        /// <summary>Settings: --content (CDN folder), --data (records, uploads), --settings (JSON file).</summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var content = Path.GetFullPath(app.Configuration["content"] ?? "content");
            var data = Path.GetFullPath(app.Configuration["data"] ?? "data");
            var settings = app.Configuration["settings"] ?? Path.Combine(AppContext.BaseDirectory, "settings.json");
            Directory.CreateDirectory(data);
            JsonNode Settings() => JsonNode.Parse(File.ReadAllText(settings));

            app.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Ok());
            app.MapPost("/Api/Config/GetAppCommonConfig", () =>
            {
                var common = Settings()["Common"]!;
                common["Time"] = DateTime.Now.ToString("s");
                return Results.Text(common.ToJsonString(), "application/json");
            });
            app.MapPost("/Api/Config/GetAppConfig", async (HttpRequest request) =>
            {
                var environment = (await JsonNode.ParseAsync(request.Body))?["Environment"]?.GetValue<string>() ?? "";
                var config = Settings()["AppConfig"]?[environment];
                return config == null
                    ? Results.BadRequest($"no app config for environment '{environment}'")
                    : Results.Text(config.ToJsonString(), "application/json");
            });
            app.MapPost("/Api/EventLog/RecordByGuest", async (HttpRequest request) =>
            {
                var record = await new StreamReader(request.Body).ReadToEndAsync();
                lock (RecordLock) File.AppendAllText(Path.Combine(data, "records.jsonl"), record.ReplaceLineEndings(" ") + "\n");
                return Results.Ok();
            });
            app.MapPost("/Api/EventLog/UploadLogZip", async (HttpRequest request) =>
            {
                var file = (await request.ReadFormAsync()).Files["media"];
                if (file == null) return Results.BadRequest("no media file");
                Directory.CreateDirectory(Path.Combine(data, "uploads"));
                await using var target = File.Create(Path.Combine(data, "uploads", Path.GetFileName(file.FileName)));
                await file.CopyToAsync(target);
                return Results.Ok("stored " + file.FileName);
            });
            app.MapGet("/{**path}", (string path) =>
            {
                var full = Path.GetFullPath(Path.Combine(content, path ?? ""));
                return full.StartsWith(content + Path.DirectorySeparatorChar) && File.Exists(full)
                    ? Results.File(full, "application/octet-stream")
                    : Results.NotFound();
            });
            return app;
        }
    }
}
