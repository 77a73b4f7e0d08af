// Stand-in for the Unity engine's animation (not the engine itself): an Animator keeps its parameters
// and plays the state of its controller that they select; nothing moves, but the clips' events are
// sent at their times. The controllers are placeholders the start builds in code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Calls the method functionName on the animated object when the clip reaches time (seconds).</summary>
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public AnimationEvent(string functionName, float time) { this.functionName = functionName; this.time = time; }
    }

    /// <summary>A placeholder clip: a name, a length in seconds and the events it sends.</summary>
    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        public float length;

        public AnimationClip(string name, float length, params AnimationEvent[] events)
        {
            this.name = name;
            this.length = length;
            _events.AddRange(events);
        }

        internal List<AnimationEvent> events { get { return _events; } }
    }

    /// <summary>
    /// One state of a placeholder controller (the stand-in's own type: in the engine, states are
    /// edited, not built in code): the clip it plays, the parameter values that select it, and
    /// optionally a float parameter that multiplies its speed.
    /// </summary>
    public class AnimatorState
    {
        internal readonly List<KeyValuePair<string, object>> conditions = new List<KeyValuePair<string, object>>();
        public readonly AnimationClip clip;
        public string speedParameter;

        public AnimatorState(AnimationClip clip) { this.clip = clip; }

        /// <summary>Selected only while the parameter equals value (a bool, an int or a float).</summary>
        public AnimatorState When(string parameter, object value)
        {
            conditions.Add(new KeyValuePair<string, object>(parameter, value));
            return this;
        }

        /// <summary>The state plays at the Animator's speed times this float parameter.</summary>
        public AnimatorState SpeedFrom(string parameter)
        {
            speedParameter = parameter;
            return this;
        }
    }

    /// <summary>
    /// A placeholder controller: its states in order. The first whose conditions all hold plays; a
    /// state without conditions is the default.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly AnimatorState[] states;

        public RuntimeAnimatorController(string name, params AnimatorState[] states)
        {
            this.name = name;
            this.states = states;
        }

        public AnimationClip[] animationClips { get { return states.Select(s => s.clip).Distinct().ToArray(); } }
    }

    /// <summary>
    /// Parameters and the playing state. Once a frame after FixedUpdate the state that the parameters
    /// select plays on: its time grows by deltaTime × speed (× the state's speed parameter), and each
    /// event of its clip whose time is passed is sent with SendMessage to this object, again on every
    /// loop of the clip while the state stays selected. A newly selected state starts from 0.
    /// </summary>
    public class Animator : Behaviour
    {
        Dictionary<string, object> _parameters = new Dictionary<string, object>();
        AnimatorState _state;
        double _time;
        int _steppedFrame = -2;
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        static Animator() { Simulation.Hook(); }

        internal override void Copied() { _parameters = new Dictionary<string, object>(_parameters); }

        public bool GetBool(string name) { return Get<bool>(name); }
        public int GetInteger(string name) { return Get<int>(name); }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }

        T Get<T>(string name)
        {
            object v;
            return _parameters.TryGetValue(name, out v) && v is T t ? t : default(T);
        }

        bool Selects(AnimatorState state)
        {
            foreach (var c in state.conditions)
            {
                object v;
                if (!_parameters.TryGetValue(c.Key, out v)) v = c.Value is bool ? (object)false : c.Value is int ? (object)0 : 0f;
                if (!v.Equals(c.Value)) return false;
            }
            return true;
        }

        internal static void StepAll()
        {
            foreach (var animator in Object.FindObjectsOfType<Animator>()) animator.Step(Time.deltaTime);
        }

        void Step(float dt)
        {
            // An animator that was off or inactive starts again from its default state, as in the engine.
            if (_steppedFrame != Time.frameCount - 1) _state = null;
            _steppedFrame = Time.frameCount;
            if (destroyed || !enabled || runtimeAnimatorController == null) { _state = null; return; }
            var state = runtimeAnimatorController.states.FirstOrDefault(Selects);
            if (state != _state) { _state = state; _time = 0; }
            if (state == null) return;
            var rate = speed * (state.speedParameter == null ? 1f : GetFloat(state.speedParameter));
            double from = _time, to = _time + (double)dt * rate;
            _time = to;
            var length = state.clip.length;
            if (length <= 0 || rate <= 0) return;
            foreach (var evt in state.clip.events.OrderBy(e => e.time))
            {
                // Each loop k reaches the event at k × length + time; the very start counts too.
                for (var k = System.Math.Floor(from / length); k * length + evt.time <= to + 1e-6; k++)
                {
                    var at = k * length + evt.time;
                    if (at > from + 1e-6 || (from == 0 && at == 0)) Engine.Send(gameObject, evt.functionName, null, false);
                    if (_state != state || destroyed) return;
                }
            }
        }
    }
}
