// Stand-in for the Unity engine's audio (not the engine itself): nothing is heard; a source keeps
// what is set, and each clip it starts is written down so the start's screen can say it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A placeholder clip: a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
    }

    /// <summary>
    /// Play and PlayOneShot write the clip's name down (if the source is on); isPlaying holds from
    /// Play until the clip's length has passed, or until Stop when it loops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        static readonly List<string> _played = new List<string>();
        static AudioSource() { Engine.Resetting += () => _played.Clear(); }

        public AudioClip clip;
        public bool loop;
        bool _playing;
        float _startedAt;

        public bool isPlaying { get { return _playing && clip != null && (loop || Time.time < _startedAt + clip.length); } }

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            _playing = true;
            _startedAt = Time.time;
            _played.Add(clip.name);
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (isActiveAndEnabled && oneShot != null) _played.Add(oneShot.name);
        }

        public void Stop() { _playing = false; }

        /// <summary>The start's part: the clips started since the last call, in order.</summary>
        public static List<string> TakePlayed()
        {
            var played = new List<string>(_played);
            _played.Clear();
            return played;
        }
    }
}
