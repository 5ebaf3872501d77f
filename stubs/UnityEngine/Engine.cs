// Stand-in for Unity's player loop, Time, Input, Application and Screen. Engine.Frame() is the
// stand-in's own entry: it advances the engine by one frame. No rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(float at, Object obj)> doomed = new List<(float, Object)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedClock;
        private static double audioClock;
        private static long audioFrames;

        public static float FrameTime = 1f / 60f;

        /// <summary>Every stereo sample the audio output played so far.</summary>
        public static readonly List<float> AudioOut = new List<float>();

        /// <summary>Raised before and after the stand-in resets, so the game's parts can clear theirs.</summary>
        public static event Action Resetting;

        internal static IEnumerable<GameObject> Live() => objects.Where(g => g.Live).ToArray();

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) g.destroyed = true;
            objects.Clear();
            doomed.Clear();
            AudioOut.Clear();
            Time.time = 0f;
            fixedClock = 0f;
            audioClock = 0;
            audioFrames = 0;
            Input.Clear();
            GUI.drawn.Clear();
            Resetting?.Invoke();
        }

        /// <summary>Runs one frame: FixedUpdate as time requires, Update, LateUpdate, OnGUI, then the audio.</summary>
        public static void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Input.BeginFrame();
            fixedClock += FrameTime;
            while (fixedClock >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedClock -= Time.fixedDeltaTime;
                Starts();
                Each("FixedUpdate");
            }
            Starts();
            Each("Update");
            foreach (var (at, obj) in doomed.Where(d => d.at <= Time.time + 1e-5f).ToArray())
            {
                doomed.Remove((at, obj));
                Object.Destroy(obj);
            }
            Each("LateUpdate");
            GUI.drawn.Clear();
            Each("OnGUI");
            Audio();
        }

        private static void Audio()
        {
            audioClock += FrameTime;
            long total = (long)Math.Round(audioClock * AudioSettings.outputSampleRate);
            var data = new float[(total - audioFrames) * 2];
            audioFrames = total;
            // Unity calls OnAudioFilterRead on its audio thread with the source's playing sound;
            // here it runs once per frame on the main loop with a zeroed two-channel buffer, at
            // 48000 Hz and the default 1/60 s frame 800 frames, so 1600 floats.
            foreach (var c in Behaviours().Where(c => c.GetComponent<AudioSource>()))
                Call(c, "OnAudioFilterRead", data, 2);
            AudioOut.AddRange(data);
        }

        private static IEnumerable<Behaviour> Behaviours() =>
            Live().SelectMany(g => g.components.ToArray()).OfType<Behaviour>();

        private static void Starts()
        {
            foreach (var c in Behaviours().Where(c => !c.started && c.enabled).ToArray())
            {
                c.started = true;
                Call(c, "Start");
            }
        }

        private static void Each(string message)
        {
            foreach (var c in Behaviours().ToArray())
                if (c && c.enabled && c.gameObject.Live && c.started) Call(c, message);
        }

        internal static void Call(Component c, string message, params object[] args)
        {
            var key = (c.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (Type t = c.GetType(); method == null && t != null && t != typeof(Component); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            try
            {
                method?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("[Error  : Unity] " + c.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        // A live copy's components wake once the whole copy is built.
        internal static void Awaken(GameObject root)
        {
            if (!root.Live) return;
            foreach (var c in Component.Tree(root.transform).SelectMany(t => t.gameObject.components).ToArray()) Awaken(c);
        }

        internal static void Awaken(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && c) Call(c, "OnEnable");
        }

        internal static void DestroyLater(Object obj, float at) => doomed.Add((at, obj));

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in g.components.ToArray()) DestroyNow(c);
                g.transform.parentTransform?.children.Remove(g.transform);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Component c)
            {
                if (c.destroyed) return;
                c.destroyed = true;
                // Only OnDestroy is sent; Unity sends OnDisable first to an enabled component that
                // is being destroyed.
                if (c.awoken && c.gameObject.Live) Call(c, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            else if (obj) obj.destroyed = true;
        }

        // Copies a hierarchy with its components' field values; references into the copy point at the copies.
        internal static Dictionary<object, object> CloneTree(GameObject source, Transform parent, bool live)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject Make(GameObject from, Transform under)
            {
                var to = new GameObject(from.name, live) { layer = from.layer, hideFlags = from.hideFlags };
                map[from] = to;
                map[from.transform] = to.transform;
                to.transform.localPosition = from.transform.localPosition;
                to.transform.localRotation = from.transform.localRotation;
                to.transform.localScale = from.transform.localScale;
                if (under) to.transform.SetParent(under, false);
                foreach (var c in from.components.Where(c => !(c is Transform)))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.gameObject = to;
                    to.components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
                foreach (var child in from.transform.children.ToArray()) Make(child.gameObject, to.transform);
                return to;
            }
            Make(source, parent);
            // Every non-readonly instance field is copied, private and unserialized ones too;
            // Unity's Instantiate copies only serialized fields and leaves the others at their
            // defaults.
            foreach (var (from, to) in pairs)
                for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly) f.SetValue(to, Map(f.GetValue(from), map));
            return map;
        }

        private static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Map(a.GetValue(i), map), i);
                    return array;
            }
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive) f.SetValue(value, Map(f.GetValue(value), map));
            return value;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        /// <summary>
        /// Unity's default fixed step is 0.02 s; here it is 1/60. With the default FrameTime, each
        /// Frame adds 1/60 to fixedClock, which passes the 1/60 - 1e-5 test once, so FixedUpdate
        /// runs exactly once per frame.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>Stand-in only: the key goes down in the next frame and is released after it.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void Clear()
        {
            pressed.Clear();
            down.Clear();
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
    }

    public static class Screen
    {
        /// <summary>
        /// This stub gives a fixed 1920 by 1080; Unity reports the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
