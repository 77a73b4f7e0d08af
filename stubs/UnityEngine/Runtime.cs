// Stand-in for the Unity engine (not the engine itself): clock, random numbers, logging, saved
// preferences, application facts, JSON, web requests and yield instructions.
// Settings: GAME_SERVER=host:port receives every web request; GAME_DATA=dir holds PlayerPrefs and
// the device id; GAME_LANGUAGE=English|Russian is the system language; GAME_SEED seeds Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime = Engine.FrameTime;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Here realtimeSinceStartup and timeSinceLevelLoad both return the stub's time, which
        /// moves only through Advance. In Unity, the first is real time that timeScale does not
        /// affect, and the second restarts at each scene load.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
    }

    public static class Random
    {
        static System.Random _random = Seeded();
        static System.Random Seeded()
        {
            var seed = Environment.GetEnvironmentVariable("GAME_SEED");
            return seed == null ? new System.Random() : new System.Random(int.Parse(seed));
        }
        public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }
        /// <summary>Integers: max is exclusive, as in the engine.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
        public static float value { get { return (float)_random.NextDouble(); } }
        public static void InitState(int seed) { _random = new System.Random(seed); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogException(Exception e) { Engine.Report(e); }
    }

    public enum SystemLanguage { Belarusian, English, Russian, Ukrainian, Unknown }
    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer, WindowsEditor }

    public static class Application
    {
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage lang;
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE") ?? "English", out lang) ? lang : SystemLanguage.English;
            }
        }
        public static int targetFrameRate = -1;
        /// <summary>
        /// In this stub, Quit only sets Engine.QuitRequested and OpenURL only logs the address,
        /// whereas in Unity the player closes and the browser opens.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        internal static string DataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA")
                          ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".arena-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var file = Path.Combine(Application.DataPath, "device_id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }

    /// <summary>Saved preferences: one JSON file in GAME_DATA, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> Load()
        {
            var file = Path.Combine(Application.DataPath, "playerprefs.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
        }
        static void Set(string key, object value)
        {
            var all = Load();
            all[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(Path.Combine(Application.DataPath, "playerprefs.json"), JsonSerializer.Serialize(all));
        }
        static bool TryGet(string key, JsonValueKind kind, out JsonElement v) { return Load().TryGetValue(key, out v) && v.ValueKind == kind; }

        public static string GetString(string key, string defaultValue = "") { JsonElement v; return TryGet(key, JsonValueKind.String, out v) ? v.GetString() : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { JsonElement v; return TryGet(key, JsonValueKind.Number, out v) && v.TryGetInt32(out var i) ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { JsonElement v; return TryGet(key, JsonValueKind.Number, out v) ? v.GetSingle() : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static bool HasKey(string key) { return Load().ContainsKey(key); }
        public static void DeleteKey(string key)
        {
            var all = Load();
            all.Remove(key);
            File.WriteAllText(Path.Combine(Application.DataPath, "playerprefs.json"), JsonSerializer.Serialize(all));
        }
        /// <summary>
        /// Save is empty in this stub because each Set and DeleteKey already rewrites the file,
        /// whereas Unity writes changes to disk on Save or when the application quits.
        /// </summary>
        public static void Save() { }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Options); }
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), Options); }
    }

    public class YieldInstruction { }
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// A web request, done at once: the URL's host is replaced by GAME_SERVER, keeping path and query,
    /// so no request leaves this machine. A failure sets error.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string url { get; private set; }
        public string text { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        /// <summary>
        /// isDone and progress are fixed because the constructor finishes the request before
        /// returning, unlike Unity's WWW, which runs it in the background.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }

        public WWW(string url)
        {
            this.url = url;
            if (File.Exists(url)) { bytes = File.ReadAllBytes(url); text = File.ReadAllText(url); return; }
            try
            {
                var uri = new Uri(url);
                var server = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:8080";
                var target = "http://" + server + uri.PathAndQuery;
                using (var response = Client.GetAsync(target).GetAwaiter().GetResult())
                {
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    text = System.Text.Encoding.UTF8.GetString(bytes);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
                text = "";
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(bytes ?? new byte[0]); }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes ?? new byte[0]);
                return t;
            }
        }

        /// <summary>
        /// Dispose does nothing here, whereas Unity's WWW aborts a request that is still in
        /// progress.
        /// </summary>
        public void Dispose() { }
    }
}
