// Stand-in for UnityEngine.Resources and prefabs: a prefab is a JSON file (see README) under the
// folder the host names; an AudioClip is any file of that path.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Every Load here reads the folder on disk again and builds a new object, where Unity hands
    /// back the same loaded asset for repeated loads of one path.
    /// </summary>
    public static class Resources
    {
        /// <summary>Host setting: the folder that holds what Resources.Load finds.</summary>
        public static string Folder { get; set; } = "Resources";

        /// <summary>A missing resource is null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var basePath = Path.Combine(Folder, path);
            if (typeof(T) == typeof(AudioClip))
            {
                var dir = Path.GetDirectoryName(basePath);
                var found = Directory.Exists(dir) && Directory.EnumerateFiles(dir, Path.GetFileName(basePath) + ".*").Any();
                // The clip made here carries only the name; unlike Unity, no audio data is read
                // from the file.
                return found ? new AudioClip { name = Path.GetFileName(path) } as T : null;
            }
            if (!File.Exists(basePath + ".prefab")) return null;
            var asset = Prefab.Build(JsonDocument.Parse(File.ReadAllText(basePath + ".prefab")).RootElement, null, true);
            return typeof(T) == typeof(GameObject) ? asset as T : asset.GetComponent(typeof(T)) as T;
        }
    }

    /// <summary>Builds a prefab's objects, wires the named fields, then wakes them.</summary>
    internal static class Prefab
    {
        internal static bool building;

        internal static GameObject Build(JsonElement json, Transform parent, bool asAsset)
        {
            building = true;
            GameObject root;
            try
            {
                var all = new System.Collections.Generic.List<(GameObject go, JsonElement json)>();
                root = Create(json, parent, all);
                root.prefab = json;
                root.isAsset = asAsset;
                if (asAsset) GameObject.roots.Remove(root);
                foreach (var (go, node) in all)
                {
                    if (!node.TryGetProperty("components", out var comps)) continue;
                    foreach (var comp in comps.EnumerateArray())
                    {
                        var component = go.GetComponent(FindType(comp.GetProperty("type").GetString()));
                        if (!comp.TryGetProperty("fields", out var fields)) continue;
                        foreach (var field in fields.EnumerateObject())
                            SetField(component, field.Name, field.Value, all.Select(a => a.go).ToList());
                    }
                }
            }
            finally
            {
                building = false;
            }
            root.Awaken();
            return root;
        }

        private static GameObject Create(JsonElement json, Transform parent, System.Collections.Generic.List<(GameObject, JsonElement)> all)
        {
            var go = new GameObject(json.GetProperty("name").GetString());
            if (parent != null) go.transform.SetParent(parent);
            all.Add((go, json));
            if (json.TryGetProperty("components", out var comps))
                foreach (var comp in comps.EnumerateArray())
                    go.AddComponent(FindType(comp.GetProperty("type").GetString()));
            if (json.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray())
                    Create(child, go.transform, all);
            return go;
        }

        private static Type FindType(string fullName) =>
            Object.FindType(fullName) ?? throw new TypeLoadException($"prefab component type {fullName} not found");

        private static void SetField(Component component, string name, JsonElement value, System.Collections.Generic.List<GameObject> objects)
        {
            MemberInfo member = null;
            for (var t = component.GetType(); t != null && member == null; t = t.BaseType)
                member = (MemberInfo)t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         ?? t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (member == null) throw new MissingMemberException(component.GetType().Name, name);
            var type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            object v;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var target = objects.FirstOrDefault(o => o.name == value.GetString());
                v = type == typeof(GameObject) ? target : target?.GetComponent(type);
            }
            else v = value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
                _ => Convert.ChangeType(value.GetDouble(), type),
            };
            if (member is FieldInfo fi) fi.SetValue(component, v);
            else ((PropertyInfo)member).SetValue(component, v);
        }
    }
}
