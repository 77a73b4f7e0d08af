// Stand-in for the Unity engine's rendering (not the engine itself): nothing is drawn; renderers,
// materials, meshes, lines, particles and lights are data holders that keep what is set.
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        internal Vector2 _offset;
        public Vector2 mainTextureScale = Vector2.one;
        public Color color = Color.white;
        public void SetTextureOffset(string propertyName, Vector2 offset) { _offset = offset; }
    }

    /// <summary>On or off, with a material of its own (a copied renderer copies it, as in the engine).</summary>
    public class Renderer : Component
    {
        Material _material;
        public bool enabled = true;

        internal override void Copied() { if (_material != null) _material = (Material)_material.ShallowCopy(); }

        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        internal override void Copied() { base.Copied(); _positions = (Vector3[])_positions.Clone(); }

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }
        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
    }

    /// <summary>Where a mesh stands: kept, not multiplied out.</summary>
    public struct Matrix4x4
    {
        internal Vector3 _position, _scale;
        internal Quaternion _rotation;
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4 { _position = pos, _rotation = q, _scale = s }; }
    }

    public class Mesh : Object
    {
        internal CombineInstance[] _combined = new CombineInstance[0];
        public void CombineMeshes(CombineInstance[] combine) { _combined = combine.ToArray(); }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    /// <summary>No particles live: Play starts it, and it stops by itself once main.duration has passed.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime;
        }

        /// <summary>The settings, read and written through to the system, as in the engine.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public float duration { get { return _system._duration; } set { _system._duration = value; } }
            public float startLifetime { get { return _system._startLifetime; } set { _system._startLifetime = value; } }
            public int maxParticles { get { return _system._maxParticles; } }
        }

        float _duration = 5f, _startLifetime = 5f, _startedAt;
        int _maxParticles = 1000;
        bool _playing;

        public MainModule main { get { return new MainModule(this); } }
        public bool isStopped { get { return !_playing || Time.time >= _startedAt + _duration; } }
        public void Play() { _playing = true; _startedAt = Time.time; }
        public void Stop() { _playing = false; }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
    }

    public static class QualitySettings
    {
        static int _level = 2;
        public static int GetQualityLevel() { return _level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { _level = index; }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A placeholder atlas: the sprites it is made with.</summary>
    public class SpriteAtlas : Object
    {
        readonly Sprite[] _sprites;
        public SpriteAtlas(params Sprite[] sprites) { _sprites = sprites; }
        /// <summary>Fills the array with as many sprites as fit; returns how many.</summary>
        public int GetSprites(Sprite[] sprites)
        {
            var n = System.Math.Min(sprites.Length, _sprites.Length);
            System.Array.Copy(_sprites, sprites, n);
            return n;
        }
    }
}
