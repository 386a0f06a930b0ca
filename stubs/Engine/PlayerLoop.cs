// Stand-in for Unity's player loop, the host's entry (not Unity API): runs frames with Start,
// Update, coroutines, main-thread continuations and end-of-frame destroys, and takes a user's
// input lines (click, key, show, quit).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.UI;
using TMPro;

namespace UnityEngine
{
    /// <summary>
    /// Each frame here sends Start, then Update, steps coroutines, runs posted continuations, ends
    /// pending destroys and, once quit is asked, sends OnApplicationQuit; unlike Unity, no
    /// FixedUpdate, LateUpdate or rendering happens in it.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<Object> pendingDestroy = new();
        private static readonly List<Routine> Routines = new();
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> Posted = new();
        private static readonly ConcurrentQueue<string> Lines = new();
        private static readonly MainThreadContext Context = new();
        internal static int frameCount;
        internal static bool quitRequested;

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue((d, state));
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new();
            public Func<bool> wait;
            public Coroutine handle = new();
        }

        /// <summary>Runs frames until Application.Quit or the line "quit"; input lines are a user's.</summary>
        public static void Run(TextReader input)
        {
            new Thread(() => { string line; while ((line = input.ReadLine()) != null) Lines.Enqueue(line); }) { IsBackground = true }.Start();
            while (!quitRequested)
            {
                var start = Time.realtimeSinceStartup;
                while (Lines.TryDequeue(out var line)) Command(line);
                Frame();
                // A targetFrameRate of zero or below paces frames at 60 here, whereas Unity's
                // default of -1 means the platform's default rate.
                var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                var left = 1f / rate - (Time.realtimeSinceStartup - start);
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        /// <summary>Runs frames until the condition holds or the time is up; false on time-out.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 30)
        {
            var end = Time.realtimeSinceStartup + seconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup > end || quitRequested) return condition();
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            frameCount++;
            Time.BeginFrame();
            Input.BeginFrame();
            foreach (var b in Behaviours().Where(b => !b.started).ToList())
            {
                // Start here goes to a behaviour whose object is active even while the behaviour
                // itself is disabled; Unity holds Start back until the script is enabled.
                if (!b || !b.gameObject.activeInHierarchy) continue;
                b.started = true;
                b.Send("Start");
            }
            foreach (var b in Behaviours().ToList())
                if (b && b.started && b.enabled && b.gameObject.activeInHierarchy) b.Send("Update");
            foreach (var r in Routines.ToList())
            {
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) Routines.Remove(r);
                else Step(r);
            }
            while (Posted.TryDequeue(out var p))
            {
                try { p.Item1(p.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
            DestroyPending();
            if (quitRequested)
                foreach (var b in Behaviours().ToList()) b.Send("OnApplicationQuit");
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            GameObject.All().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).Where(b => b.awoken);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            Routines.Add(r);
            Step(r);
            return r.handle;
        }

        /// <summary>Moves a coroutine on until it waits; a yielded IEnumerator runs to its end first.</summary>
        private static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                if (r.wait != null && !r.wait()) return;
                r.wait = null;
                var top = r.stack.Peek();
                try
                {
                    if (!top.MoveNext()) { r.stack.Pop(); continue; }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    r.stack.Clear();
                    break;
                }
                var next = frameCount + 1;
                switch (top.Current)
                {
                    case IEnumerator nested: r.stack.Push(nested); break;
                    case WaitForSecondsRealtime w:
                        var until = Time.realtimeSinceStartup + w.waitTime;
                        r.wait = () => Time.realtimeSinceStartup >= until;
                        break;
                    case AsyncOperation op: r.wait = () => op.isDone; break;
                    case Coroutine c: r.wait = () => c.done; break;
                    // Any other yielded value, WaitForSeconds and WaitForEndOfFrame included,
                    // resumes on the next frame here; Unity waits the scaled seconds or for the
                    // end of the current frame.
                    default: r.wait = () => frameCount >= next; break;
                }
            }
            r.handle.done = true;
            Routines.Remove(r);
        }

        private static void DestroyPending()
        {
            var list = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (var o in list) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                GameObject.roots.Remove(go);
                return;
            }
            o.destroyed = true;
            if (o is not Component comp) return;
            comp.gameObject.components.Remove(comp);
            if (o is MonoBehaviour { awoken: true } b) b.Send("OnDestroy");
        }

        /// <summary>Ends every object, coroutine and pending input at once, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var root in GameObject.roots.ToList()) DestroyNow(root);
            Routines.Clear();
            Posted.Clear();
            pendingDestroy.Clear();
            quitRequested = false;
            SceneManagement.SceneManager.active = new SceneManagement.Scene { name = "Launch" };
        }

        /// <summary>One line of a user's input: click NAME, key NAME, show, quit.</summary>
        public static void Command(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "click":
                    var button = GameObject.AllActive().Where(g => g.name == arg).Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b);
                    if (button == null) Console.WriteLine($"no active button named {arg}");
                    else if (!button.interactable) Console.WriteLine($"{arg} is not interactable");
                    else button.onClick.Invoke();
                    break;
                case "key":
                    if (Enum.TryParse<KeyCode>(arg, out var key)) Input.Press(key);
                    else Console.WriteLine($"no key named {arg}");
                    break;
                case "show": Show(); break;
                case "quit": Application.Quit(); break;
                case "": break;
                default: Console.WriteLine("commands: click NAME, key NAME, show, quit"); break;
            }
        }

        private static void Show()
        {
            foreach (var root in GameObject.roots.ToList().Where(r => r.activeInHierarchy && r.hideFlags == HideFlags.None))
            foreach (var t in root.transform.Descendants().Where(t => t.gameObject.activeInHierarchy))
            {
                var depth = 0;
                for (var p = t.parent; p != null; p = p.parent) depth++;
                var g = t.gameObject;
                var info = new List<string>();
                if (g.GetComponent<TextMeshProUGUI>() is { } text) info.Add($"text \"{text.text}\"");
                if (g.GetComponent<Slider>() is { } slider) info.Add($"value {slider.value:0.##}");
                if (g.GetComponent<Image>() is { } image) info.Add($"fill {image.fillAmount:0.##}");
                if (g.GetComponent<Button>() is { } button) info.Add(button.interactable ? "interactable" : "not interactable");
                Console.WriteLine(new string(' ', depth * 2) + g.name + (info.Count > 0 ? ": " + string.Join(", ", info) : ""));
            }
        }
    }
}
