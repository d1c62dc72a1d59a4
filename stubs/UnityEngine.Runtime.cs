// Stand-in for the Unity engine's runtime services and attributes: serialization attributes,
// Debug (to stderr), Input (fed by the host), PlayerPrefs (a JSON file under
// Application.persistentDataPath), Application, JsonUtility (through Newtonsoft.Json), Physics,
// SceneManagement, ScriptableObject, UnityEngine.Serialization, UnityEngine.Pool and
// Unity.VisualScripting's GetOrAddComponent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Attributes and static services shaped like Unity's, backed by plain .NET state: Input
    /// answers from two key sets that NextFrame swaps, and PlayerPrefs reloads whenever
    /// persistentDataPath changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, unlike Unity's HeaderAttribute, which keeps it in a public
        /// header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped, unlike Unity's RangeAttribute, which keeps them in its min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public enum KeyCode
    {
        Return = 13,
        Space = 32,
        Semicolon = 59,
        A = 97, D = 100, E = 101, I = 105, Q = 113, S = 115, U = 117, W = 119, Z = 122,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> hostDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        /// <summary>Host: press or release a key; the frame loop sees it from the next frame.</summary>
        public static void HostSetKey(KeyCode key, bool down)
        {
            if (down) hostDown.Add(key);
            else hostDown.Remove(key);
        }

        internal static void HostClear()
        {
            hostDown.Clear();
            current.Clear();
            previous.Clear();
        }

        internal static void NextFrame()
        {
            previous = current;
            current = new HashSet<KeyCode>(hostDown);
        }

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !current.Contains(key) && previous.Contains(key);
    }

    public static class Application
    {
        static string persistent = Path.Combine(Path.GetTempPath(), "unity-standin-data");

        /// <summary>Set by the host; PlayerPrefs and save files live there.</summary>
        public static string persistentDataPath
        {
            get => persistent;
            // Settable here so the host can move it, whereas Unity's persistentDataPath is
            // read-only.
            set => persistent = value;
        }

        /// <summary>
        /// Only raises EngineHost.QuitRequested and returns, whereas Unity's player shuts the
        /// application down.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue;
    }

    /// <summary>Writes and reads the fields Unity serializes (public or [SerializeField]), through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                // Every field is made writable, so readonly fields are written and read back from
                // JSON, whereas Unity's serializer skips readonly fields entirely.
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Formatting.None, settings);
        // Unity reports unreadable JSON as an ArgumentException.
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only the constructor runs, public or not, whereas Unity's CreateInstance also calls
            // Awake and OnEnable on the new object.
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            return so;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }

        public GameObject[] GetRootGameObjects() => name == EngineHost.activeSceneName ? EngineHost.sceneRoots.ToArray() : new GameObject[0];
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(EngineHost.activeSceneName);
    }
}

namespace UnityEngine.Serialization
{
    // Holds the namespace that two scripts' `using UnityEngine.Serialization;` names.
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.Pool
{
    /// <summary>The game only builds the pool and never draws from it.</summary>
    public class ObjectPool<T> where T : class
    {
        /// <summary>
        /// Every argument is dropped, whereas Unity's constructor throws for a null createFunc and
        /// for a maxSize of zero or less.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
        }
    }
}

namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class ComponentHolderProtocol
    {
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();
        public static T GetOrAddComponent<T>(this Component c) where T : Component => c.gameObject.GetOrAddComponent<T>();
    }
}
