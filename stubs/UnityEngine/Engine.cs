// Stand-in for the Unity engine (not the engine itself): the player loop on a simulated clock.
// One frame is Engine.FrameTime seconds: Start, FixedUpdate (and the physics step), Update, Invoke,
// coroutines, LateUpdate, then the destroys and the scene load asked for during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        public static readonly List<GameObject> Objects = new List<GameObject>();
        /// <summary>Exceptions thrown by scripts; the loop logs them and goes on, as the engine does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>Runs after each FixedUpdate: the physics step of the physics stand-in.</summary>
        public static event Action FixedStep;
        /// <summary>Runs on Reset: the stand-ins drop what they keep between frames (touches, presses, axes, sounds).</summary>
        internal static event Action Resetting;
        public static bool QuitRequested;

        static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        static readonly List<Routine> _routines = new List<Routine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        public static void Reset()
        {
            foreach (var go in Objects.ToList()) Kill(go);
            Objects.Clear(); Errors.Clear(); _pendingStart.Clear(); _routines.Clear(); _invokes.Clear(); _destroys.Clear();
            QuitRequested = false;
            Resetting?.Invoke();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
        }

        /// <summary>Runs frames until this much simulated time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            Time.Advance(FrameTime);
            RunStarts();
            // FixedUpdate and the physics step run exactly once per frame here, while the engine
            // runs them as many times as its own fixed timestep fits into the time that has
            // passed, which can be none or several in one frame.
            Broadcast("FixedUpdate");
            FixedStep?.Invoke();
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            RunRoutines();
            Broadcast("LateUpdate");
            EndOfFrame();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var go in Objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && mb.started && mb.gameObject.activeInHierarchy) yield return mb;
        }

        static void Broadcast(string method)
        {
            foreach (var mb in Live().ToList())
                if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, method);
        }

        static bool _startPhase;

        static void RunStarts()
        {
            _startPhase = true;
            try { RunStartBatches(); }
            finally { _startPhase = false; }
        }

        static void RunStartBatches()
        {
            while (_pendingStart.Count > 0)
            {
                var batch = _pendingStart.ToList();
                _pendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.destroyed || mb.started) continue;
                    if (!mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    mb.started = true;
                    var m = FindMethod(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    if (m.ReturnType == typeof(IEnumerator)) StartRoutine(mb, (IEnumerator)Invoke(mb, m, null), "Start");
                    else Invoke(mb, m, null);
                }
            }
        }

        // ---- lifecycle -------------------------------------------------------------------

        internal static void Activated(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            go.everActive = true;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (mb.enabled && !mb.onEnableCalled && go.activeInHierarchy && !mb.destroyed)
                {
                    mb.onEnableCalled = true;
                    Call(mb, "OnEnable");
                }
                if (!mb.started && !_pendingStart.Contains(mb)) _pendingStart.Add(mb);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Activated(child.gameObject);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Deactivated(child.gameObject);
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                    _routines.RemoveAll(r => r.owner == mb);
                }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled)
            {
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (!mb.onEnableCalled) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
                if (!mb.started && !_pendingStart.Contains(mb)) _pendingStart.Add(mb);
            }
            else if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object o, float t) { _destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivated(go);
                Kill(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                    _routines.RemoveAll(r => r.owner == mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                c.destroyed = true;
            }
            _routines.RemoveAll(r => r.owner.gameObject == go);
            _invokes.RemoveAll(i => i.owner.gameObject == go);
            go.destroyed = true;
            Objects.Remove(go);
        }

        static void EndOfFrame()
        {
            var due = _destroys.Where(d => d.Value <= Time.time + 1e-4f).ToList();
            foreach (var d in due) { _destroys.Remove(d); DestroyNow(d.Key); }
            var scene = SceneManagement.SceneManager.TakePending();
            if (scene != null)
            {
                foreach (var go in Objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(go);
                SceneManagement.SceneManager.Build(scene);
            }
        }

        /// <summary>Loads a scene at once, outside the frame: the start's first scene.</summary>
        public static void LoadNow(string scene)
        {
            SceneManagement.SceneManager.LoadScene(scene);
            EndOfFrame();
        }

        // ---- calls by name ---------------------------------------------------------------

        public static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = type.FullName + ":" + name + ":" + args;
            if (_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            _methods[key] = found;
            return found;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        public static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (Exception e) { Report(e); }
        }

        public static void Report(Exception e)
        {
            Errors.Add(e);
            // The exception is written to standard error, not to the engine's console.
            Console.Error.WriteLine("Exception: " + e);
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            var m = FindMethod(mb.GetType(), method, 0);
            if (m == null) return;
            if (m.ReturnType == typeof(IEnumerator)) StartRoutine(mb, (IEnumerator)Invoke(mb, m, null), method);
            else Invoke(mb, m, null);
        }

        internal static void Send(GameObject go, string method, object value, bool children)
        {
            if (go == null) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                var m = FindMethod(mb.GetType(), method, 1);
                if (m != null) Invoke(mb, m, new[] { value });
                else if ((m = FindMethod(mb.GetType(), method, 0)) != null) Invoke(mb, m, null);
            }
            if (children)
                foreach (var child in go.transform.children.ToArray())
                    if (child.gameObject.activeInHierarchy) Send(child.gameObject, method, value, true);
        }

        // ---- Invoke ----------------------------------------------------------------------

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { owner = mb, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvokes(MonoBehaviour mb, string method) { _invokes.RemoveAll(i => i.owner == mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return _invokes.Any(i => i.owner == mb && i.method == method); }

        static void RunInvokes()
        {
            foreach (var i in _invokes.Where(i => i.at <= Time.time + 1e-4f).ToList())
            {
                if (i.owner.destroyed) { _invokes.Remove(i); continue; }
                if (!i.owner.gameObject.activeInHierarchy && i.repeat < 0) continue;
                if (i.repeat > 0) i.at += i.repeat; else _invokes.Remove(i);
                Call(i.owner, i.method);
            }
        }

        // ---- coroutines ------------------------------------------------------------------

        internal class Routine
        {
            public MonoBehaviour owner;
            public string method;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle = new Coroutine();
            public Func<bool> ready;
            public int steppedFrame = -1;
            public bool Holds(IEnumerator e) { return stack.Contains(e); }
        }

        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string method = null)
        {
            var r = new Routine { owner = mb, method = method };
            if (e == null) { r.handle.done = true; return r.handle; }
            r.stack.Push(e);
            _routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopRoutines(MonoBehaviour mb, Func<Routine, bool> which)
        {
            foreach (var r in _routines.Where(r => r.owner == mb && which(r)).ToList())
            {
                _routines.Remove(r);
                r.handle.done = true;
            }
        }

        static void RunRoutines()
        {
            foreach (var r in _routines.ToList())
            {
                if (!_routines.Contains(r) || r.steppedFrame == Time.frameCount) continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { _routines.Remove(r); r.handle.done = true; continue; }
                if (r.ready == null || r.ready()) Step(r);
            }
        }

        static void Step(Routine r)
        {
            // A routine begun by Start goes on after Update in the same frame, as in the engine.
            r.steppedFrame = _startPhase ? -1 : Time.frameCount;
            r.ready = null;
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); more = false; r.stack.Clear(); break; }
                if (!_routines.Contains(r)) return;
                if (!more) { r.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested && !(cur is CustomYieldInstruction)) { r.stack.Push(nested); continue; }
                if (cur is Coroutine c) { r.ready = () => c.done; return; }
                if (cur is WaitForSeconds w) { var at = Time.time + w.seconds - 1e-4f; r.ready = () => Time.time >= at; return; }
                if (cur is WWW www) { r.ready = () => www.isDone; return; }
                if (cur is CustomYieldInstruction cy) { r.ready = () => !cy.keepWaiting; return; }
                return;
            }
            _routines.Remove(r);
            r.handle.done = true;
        }

        // ---- Instantiate -----------------------------------------------------------------

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!position.HasValue && parent == null) copy.transform.position = srcGo.transform.position;
            Activated(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var t = src.transform is RectTransform srt ? new RectTransform { anchoredPosition = srt.anchoredPosition, sizeDelta = srt.sizeDelta } : new Transform();
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            // A copy of an object whose name already ends in (Clone) keeps that name here, while
            // the engine adds another (Clone) each time, as in X(Clone)(Clone).
            var go = new GameObject(src.name.EndsWith("(Clone)") ? src.name : src.name + "(Clone)", t)
            { tag = src.tag, layer = src.layer, activeSelfFlag = src.activeSelfFlag };
            map[src] = go; map[src.transform] = t;
            foreach (var c in src.components.Skip(1))
            {
                var cc = (Component)c.ShallowCopy();
                cc.gameObject = go;
                if (cc is MonoBehaviour mb) { mb.awoken = mb.started = mb.onEnableCalled = false; if (c.GetType().Assembly != typeof(Engine).Assembly) Unserialized(mb); }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CopyTree(child.gameObject, map);
                cg.name = child.name;
                cg.transform.SetParent(t, false);
            }
            return go;
        }

        /// <summary>
        /// As the engine copies only what it serializes: a game script's copy takes its public and
        /// SerializeField fields from the original, and its other fields start as a new script's.
        /// </summary>
        static void Unserialized(MonoBehaviour copy)
        {
            // A public field is taken from the original whatever its type, so a public Dictionary
            // keeps the original's value here, whereas the engine does not serialize dictionaries
            // and would give the copy the field's fresh value.
            var fresh = Activator.CreateInstance(copy.GetType(), true);
            for (var type = copy.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(copy, f.GetValue(fresh));
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only arrays and lists whose elements are Objects are made anew here. Any
                    // other array or list, such as an int[] field, stays as the component copy
                    // left it, whereas in the engine every serialized array and list of a copy is
                    // its own.
                    var v = f.GetValue(c);
                    if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(c, n); }
                    else if (v is Array a && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var na = (Array)a.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out var ne)) na.SetValue(ne, i);
                        f.SetValue(c, na);
                    }
                    else if (v is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        var nl = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out var ne) ? ne : e);
                        f.SetValue(c, nl);
                    }
                }
        }
    }
}
