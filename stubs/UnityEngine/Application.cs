// Stand-in for the Unity engine, not the real thing: Application, Debug, Input, PlayerPrefs,
// JsonUtility, Resources, settings, attributes and the small enums around them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine.Rendering;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Engine.PersistentDataPath, created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Engine.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit(int exitCode)
        {
            Engine.QuitRequested = true;
            Engine.ExitCode = exitCode;
        }

        internal static void RaiseLogInternal(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void ClearLogHandlersInternal() => logMessageReceived = null;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    /// <summary>Prints to standard output and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);

        /// <summary>What Unity logs for an exception a script threw out of a message or coroutine.</summary>
        internal static void LogExceptionInternal(Exception e)
            => Emit(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);

        /// <summary>
        /// Only errors get a stack trace here, so Log and Warning messages reach logMessageReceived
        /// with an empty one. Unity by default also attaches a script stack trace to those.
        /// </summary>
        static void Write(object message, LogType type)
            => Emit(message == null ? "Null" : message.ToString(), type == LogType.Error ? new System.Diagnostics.StackTrace(2, true).ToString() : "", type);

        static void Emit(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Exception ? condition + Environment.NewLine + stackTrace : condition);
            Application.RaiseLogInternal(condition, stackTrace, type);
        }
    }

    /// <summary>The legacy keyboard and mouse, fed by the Engine's device methods at the start of each Step.</summary>
    public static class Input
    {
        internal const int Press = 0, Hold = 1, Release = 2, Move = 3, Button = 4;

        struct Command
        {
            public int Kind, Code;
            public float X, Y;
        }

        static readonly bool[] s_Held = new bool[512], s_Down = new bool[512], s_Once = new bool[512];
        static readonly bool[] s_Buttons = new bool[3];
        static readonly List<Command> s_Queue = new List<Command>();
        static Vector3 s_MousePosition;
        static float s_MouseDeltaX, s_MouseDeltaY;

        public static bool GetKey(KeyCode key) => s_Held[(int)key];
        public static bool GetKeyDown(KeyCode key) => s_Down[(int)key];
        public static bool GetMouseButton(int button) => button >= 0 && button < s_Buttons.Length && s_Buttons[button];
        public static Vector3 mousePosition => s_MousePosition;

        /// <summary>"Mouse X"/"Mouse Y": the mouse move since the last frame at Unity's default sensitivity 0.1.</summary>
        public static float GetAxis(string axisName)
            => axisName == "Mouse X" ? s_MouseDeltaX * 0.1f : axisName == "Mouse Y" ? s_MouseDeltaY * 0.1f : 0f;

        internal static void EnqueueInternal(int kind, int code, float x, float y)
        {
            if ((kind <= Release && (code < 0 || code >= s_Held.Length)) || (kind == Button && (code < 0 || code >= s_Buttons.Length))) return;
            s_Queue.Add(new Command { Kind = kind, Code = code, X = x, Y = y });
        }

        internal static void BeginFrameInternal()
        {
            for (int i = 0; i < s_Held.Length; i++)
            {
                s_Down[i] = false;
                if (s_Once[i]) s_Once[i] = s_Held[i] = false;
            }
            s_MouseDeltaX = s_MouseDeltaY = 0f;
            for (int i = 0; i < s_Queue.Count; i++)
            {
                var c = s_Queue[i];
                switch (c.Kind)
                {
                    case Press:
                    case Hold:
                        if (!s_Held[c.Code]) s_Down[c.Code] = true;
                        s_Held[c.Code] = true;
                        s_Once[c.Code] = c.Kind == Press;
                        break;
                    case Release:
                        s_Held[c.Code] = s_Once[c.Code] = false;
                        break;
                    case Move:
                        s_MouseDeltaX += c.X - s_MousePosition.x;
                        s_MouseDeltaY += c.Y - s_MousePosition.y;
                        s_MousePosition = new Vector3(c.X, c.Y, 0f);
                        break;
                    case Button:
                        s_Buttons[c.Code] = c.X > 0f;
                        break;
                }
            }
            s_Queue.Clear();
        }

        internal static void ResetInternal()
        {
            Array.Clear(s_Held, 0, s_Held.Length);
            Array.Clear(s_Down, 0, s_Down.Length);
            Array.Clear(s_Once, 0, s_Once.Length);
            Array.Clear(s_Buttons, 0, s_Buttons.Length);
            s_Queue.Clear();
            s_MousePosition = new Vector3(0f, 0f, 0f);
            s_MouseDeltaX = s_MouseDeltaY = 0f;
        }
    }

    /// <summary>Unity's key codes (values as in Unity) for the keys the program reads.</summary>
    public enum KeyCode
    {
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        A = 97,
        D = 100,
        E = 101,
        M = 109,
        Q = 113,
        S = 115,
        W = 119,
        F1 = 282,
        F2 = 283,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
    }

    /// <summary>Kept in a text file in persistentDataPath: read on first use, written by Save.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        static Dictionary<string, float> s_Floats;

        static Dictionary<string, float> Floats
        {
            get
            {
                if (s_Floats != null) return s_Floats;
                s_Floats = new Dictionary<string, float>();
                var file = Path.Combine(Engine.PersistentDataPath, FileName);
                if (!File.Exists(file)) return s_Floats;
                foreach (var line in File.ReadAllLines(file))
                {
                    int tab = line.LastIndexOf('\t');
                    if (tab > 0 && float.TryParse(line.Substring(tab + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        s_Floats[line.Substring(0, tab)] = value;
                }
                return s_Floats;
            }
        }

        public static float GetFloat(string key, float defaultValue) => Floats.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetFloat(string key, float value) => Floats[key] = value;

        /// <summary>
        /// Only Save writes the file, so values set without a later Save are gone when the process
        /// ends. Unity also writes preferences on its own when the application quits.
        /// </summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Floats) lines.Add(pair.Key + "\t" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
        }

        internal static void ResetInternal() => s_Floats = null;
    }

    /// <summary>Writes public (and [SerializeField]) fields of [Serializable] classes, lists and arrays, as Unity does.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var field in SerializedFields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, field.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, field.GetValue(obj), field.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type == typeof(float)) sb.Append(FormatNumber((float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture)));
            else if (type == typeof(double)) sb.Append(FormatNumber((double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture)));
            else if (type.IsEnum || type.IsPrimitive) sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                sb.Append(pretty ? "{\"instanceID\": " : "{\"instanceID\":");
                sb.Append(value is Object o && o != null ? o.GetInstanceID() : 0).Append('}');
            }
            else if (ElementType(type) is Type elementType)
            {
                var list = value as IList;
                if (list == null || list.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, list[i], elementType, pretty, depth + 1);
                }
                NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else
            {
                if (value == null)
                {
                    try { value = Activator.CreateInstance(type, true); }
                    catch (MissingMethodException) { sb.Append("{}"); return; }
                }
                WriteObject(sb, value, pretty, depth);
            }
        }

        static string FormatNumber(double value, string text)
            => double.IsNaN(value) ? "NaN" : double.IsPositiveInfinity(value) ? "Infinity" : double.IsNegativeInfinity(value) ? "-Infinity" : text;

        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            var element = ElementType(type);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            if (type.IsAbstract || type.IsGenericType) return false;
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Namespace == "UnityEngine");
        }

        /// <summary>Base class fields first, then in declaration order.</summary>
        static List<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
                fields.AddRange(SerializedFields(type.BaseType));
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType)) continue;
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) fields.Add(f);
            }
            return fields;
        }

        static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n').Append(' ', depth * 4);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (ch < 0x20) sb.Append("\\u").Append(((int)ch).ToString("x4"));
                        else sb.Append(ch);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Builtin = new Dictionary<string, Object>();
        static readonly Dictionary<Type, FieldInfo[]> s_AssetFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Every live Object of type T: scene objects, inactive ones and assets.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var o in Object.Live)
                if (o is T t) found.Add(t);
            return found.ToArray();
        }

        /// <summary>
        /// Destroys the meshes, materials and clips no live component references (through the engine's
        /// own components or a MonoBehaviour's fields).
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            // The work happens at once and nothing is returned, whereas Unity's version returns an
            // AsyncOperation that completes over later frames. References are gathered only from
            // live components and from MonoBehaviour fields typed as an Object or an IEnumerable
            // of Objects. Unity also looks at static variables when deciding what is still used.
            var refs = new List<Object>();
            foreach (var o in Object.Live)
            {
                if (!(o is Component c)) continue;
                c.CollectAssetsInternal(refs);
                if (c is MonoBehaviour) CollectFieldAssets(c, refs);
            }
            var used = new HashSet<Object>(refs, ReferenceEqualityComparer.Instance);
            var unused = new List<Object>();
            foreach (var o in Object.Live)
                if ((o is Mesh || o is Material || o is AudioClip) && !used.Contains(o)) unused.Add(o);
            foreach (var o in unused) o.MarkDestroyed();
        }

        static void CollectFieldAssets(Component c, List<Object> into)
        {
            var type = c.GetType();
            if (!s_AssetFields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) || typeof(IEnumerable<Object>).IsAssignableFrom(f.FieldType)) list.Add(f);
                s_AssetFields[type] = fields = list.ToArray();
            }
            foreach (var f in fields)
            {
                var value = f.GetValue(c);
                if (value is Object o) into.Add(o);
                else if (value is IEnumerable<Object> many) foreach (var m in many) if (!(m is null)) into.Add(m);
            }
        }

        /// <summary>An AudioClip from &lt;root&gt;/Assets/Resources/&lt;path&gt;.wav; null when there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (s_Loaded.TryGetValue(path, out var cached) && cached != null) return cached as T;
            // Any type an AudioClip cannot be assigned to yields null, and clips come only from
            // .wav files on disk under the working or base directory. Unity loads every asset type
            // from the Resources folders built into the player.
            if (!typeof(T).IsAssignableFrom(typeof(AudioClip))) return null;
            var root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
            if (root == null) return null;
            var clip = WavLoader.Load(Path.Combine(root, "Assets", "Resources", path + ".wav"), Path.GetFileName(path));
            if (clip != null) s_Loaded[path] = clip;
            return clip as T;
        }

        static string FindRoot(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources"))) return dir.FullName;
            return null;
        }

        /// <summary>Only fonts are built in: a Font object named as asked.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (s_Builtin.TryGetValue(path, out var cached) && cached != null) return cached as T;
            // Any path yields a new Font named after it. Unity knows only the built-in resource
            // names it ships with.
            if (typeof(T) != typeof(Font)) return null;
            var font = (T)Activator.CreateInstance(typeof(T), true);
            font.name = path;
            s_Builtin[path] = font;
            return font;
        }

        internal static void ResetInternal()
        {
            s_Loaded.Clear();
            s_Builtin.Clear();
        }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public enum ShadowQuality
    {
        Disable = 0,
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        internal readonly int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        internal readonly RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Cylinder = 2,
        Cube = 3,
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Flat = 3,
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool isDeviceActive => false;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// This reports the managed heap size from the .NET garbage collector. Unity's method
        /// reports memory taken by its own native allocators, and exposes managed heap use through
        /// a separate call.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}
