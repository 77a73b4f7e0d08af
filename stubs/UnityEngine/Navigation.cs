// Stand-in for the Unity engine's navigation (not the engine itself): the whole ground is walkable,
// an agent walks straight to its destination at its speed, and every point is on the mesh.
namespace UnityEngine.AI
{
    /// <summary>
    /// Walks straight toward its destination at speed, once a frame after FixedUpdate, keeping its own
    /// height (the ground is flat at the agent); velocity is zero when it stands. Switching it off
    /// drops the path; switched on again, it stands back on the mesh, at the height where it last walked
    /// (a unit lifted or dropped while its agent was off, by a jump or a pull, lands).
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool updatePosition = true;
        public bool updateRotation = true;
        Vector3 _destination, _velocity;
        bool _hasPath, _wasOff;
        float? _meshHeight;

        static NavMeshAgent() { Simulation.Hook(); }

        public Vector3 velocity { get { return isActiveAndEnabled ? _velocity : Vector3.zero; } set { _velocity = value; } }

        /// <summary>False, with nothing changed, when the agent is switched off, as in the engine.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            _destination = target;
            _hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            _hasPath = false;
            _velocity = Vector3.zero;
            return true;
        }

        internal static void StepAll()
        {
            foreach (var agent in Object.FindObjectsOfType<NavMeshAgent>()) agent.Step(Time.deltaTime);
        }

        void Step(float dt)
        {
            if (destroyed) return;
            if (!enabled) { _hasPath = false; _velocity = Vector3.zero; _wasOff = true; return; }
            var p = transform.position;
            if (_wasOff && _meshHeight.HasValue && p.y != _meshHeight.Value) transform.position = new Vector3(p.x, _meshHeight.Value, p.z);
            _wasOff = false;
            _meshHeight = transform.position.y;
            if (!_hasPath || !updatePosition) { _velocity = Vector3.zero; return; }
            var toGo = Flat(_destination - transform.position);
            var distance = toGo.magnitude;
            if (distance <= 1e-3f) { _hasPath = false; _velocity = Vector3.zero; return; }
            var dir = toGo / distance;
            var step = Mathf.Min(speed * dt, distance);
            transform.position += dir * step;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(dir);
            _velocity = step < distance ? dir * speed : Vector3.zero;
            if (step >= distance) _hasPath = false;
        }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }
    }

    /// <summary>Holds nothing: no agent steers around anything here.</summary>
    public class NavMeshObstacle : Behaviour { }

    public class NavMeshPath { }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Every point is on the mesh: the answer is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}
