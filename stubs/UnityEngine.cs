// Stand-in for the Unity engine: only the members the game's scripts call, with the engine's
// messages (Awake, OnEnable, OnDisable) sent as Unity sends them. It draws and loads nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        static readonly List<Object> live = new List<Object>();
        bool destroyed;

        public Object() => live.Add(this);

        /// <summary>
        /// This stub also returns objects on inactive GameObjects, unlike Unity's FindObjectOfType,
        /// which skips them.
        /// </summary>
        public static Object FindObjectOfType(Type type) => live.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// This stub destroys the object at once, unlike Unity, which waits until the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj) => obj?.DestroyNow();

        // No scenes load here, so every object already survives.
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            live.Remove(this);
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        internal static object Call(object target, string methodName) => target.GetType()
            .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }
#pragma warning restore CS0660, CS0661

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        // Runs the coroutine to its end at once.
        public void StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)Call(this, methodName);
            while (routine.MoveNext()) { }
        }
    }

    public enum HideFlags { None, HideAndDontSave }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public HideFlags hideFlags;
        public bool activeSelf { get; private set; } = true;

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            // This stub calls Awake even on an inactive GameObject, unlike Unity, which waits
            // until the object is first activated.
            Call(component, "Awake");
            if (activeSelf)
            {
                Call(component, "OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value != activeSelf)
            {
                activeSelf = value;
                SendMessage(value ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// This stub quietly skips components without the method, unlike Unity's SendMessage, which
        /// by default logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName) => components.ToList().ForEach(c => Call(c, methodName));

        internal override void DestroyNow()
        {
            SetActive(false);
            components.ForEach(Destroy);
            base.DestroyNow();
        }
    }

    public sealed class HideInInspector : Attribute { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1;
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// This stub has a setter, unlike Unity, where this property is read-only.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkInterface.GetIsNetworkAvailable()
            ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    // Fetches the address before the constructor returns; error is null on success.
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        public string text { get; }
        public string error { get; }

        public WWW(string url)
        {
            try
            {
                var response = client.GetAsync(url).GetAwaiter().GetResult();
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
            }
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    // Kept in PlayerPrefs.txt in the working folder, a key=value a line.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(FileName, prefs.Select(p => p.Key + "=" + p.Value));
        }

        static Dictionary<string, int> Load() => File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();
    }
}
