// Stand-in for the Unity engine (not the engine itself): scenes are built in code by the builders
// that the start registers under each scene's name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static string _pending, _active;

        /// <summary>The start's part: what builds the objects of a scene.</summary>
        public static void Register(string name, Action builder) { _builders[name] = builder; }

        /// <summary>Ends the current scene's objects at the end of the frame, then builds the named one.</summary>
        public static void LoadScene(string sceneName) { _pending = sceneName; }
        public static void LoadScene(int index) { throw new NotSupportedException("scenes are loaded by name"); }
        public static Scene GetActiveScene() { return new Scene { name = _active }; }

        internal static string TakePending() { var p = _pending; _pending = null; return p; }
        internal static void Build(string name)
        {
            _active = name;
            Action builder;
            if (!_builders.TryGetValue(name, out builder)) throw new ArgumentException("no scene named " + name);
            builder();
        }
        internal static void Reset() { _pending = null; _active = null; }
    }
}
