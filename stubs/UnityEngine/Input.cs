// Stand-in for the Unity engine's input and camera (not the engine itself): touches are fed by the
// start's typed commands; the camera looks straight down with a fixed screen-to-world mapping; the
// event system knows only the UI objects that a typed command presses.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>
    /// The touches of this frame. The start puts a finger down, moves it or lifts it between frames;
    /// the next frame shows that as Began, Moved or Ended, and the frames after as Stationary until
    /// the finger changes again (an Ended finger is gone after its frame).
    /// </summary>
    public static class Input
    {
        internal class Finger
        {
            public int id, frame;
            public Vector2 position, delta;
            public TouchPhase phase;
            public GameObject ui;
        }

        static readonly List<Finger> _fingers = new List<Finger>();

        static Input() { Engine.Resetting += () => _fingers.Clear(); }

        public static Touch[] touches { get { return Current().Select(f => ToTouch(f)).ToArray(); } }

        static Touch ToTouch(Finger f)
        {
            bool changed = f.frame == Time.frameCount;
            return new Touch
            {
                fingerId = f.id, position = f.position,
                deltaPosition = changed ? f.delta : Vector2.zero,
                phase = changed ? f.phase : TouchPhase.Stationary
            };
        }

        internal static List<Finger> Current()
        {
            _fingers.RemoveAll(f => f.phase == TouchPhase.Ended && f.frame < Time.frameCount);
            return _fingers.Where(f => f.frame <= Time.frameCount).ToList();
        }

        /// <summary>The start's part: a finger goes down at this screen point in the next frame (on this UI object, if given). Returns its id.</summary>
        public static int Press(Vector2 position, GameObject ui = null)
        {
            Current();
            int id = 0;
            while (_fingers.Any(f => f.id == id)) id++;
            _fingers.Add(new Finger { id = id, frame = Time.frameCount + 1, position = position, phase = TouchPhase.Began, ui = ui });
            return id;
        }

        /// <summary>The start's part: the finger moves to this screen point in the next frame.</summary>
        public static void MoveTo(int fingerId, Vector2 position)
        {
            var f = _fingers.First(x => x.id == fingerId);
            f.delta = position - f.position;
            f.position = position;
            f.phase = TouchPhase.Moved;
            f.frame = Time.frameCount + 1;
        }

        /// <summary>The start's part: the finger lifts in the next frame.</summary>
        public static void Lift(int fingerId)
        {
            var f = _fingers.First(x => x.id == fingerId);
            f.delta = Vector2.zero;
            f.phase = TouchPhase.Ended;
            f.frame = Time.frameCount + 1;
        }
    }

    /// <summary>
    /// Looks straight down, whatever its rotation (set it to Euler(90, -90, 0) so that its forward
    /// points down as the scripts expect). The screen is Width × Height pixels; its centre is the
    /// camera's x/z, one pixel is UnitsPerPixel world units, screen up is world −x and screen right is
    /// world +z (the directions the scripts' drag and joystick code assume).
    /// </summary>
    public class Camera : Behaviour
    {
        public const float Width = 1280, Height = 720, UnitsPerPixel = 0.1f;

        /// <summary>The enabled camera on the first active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>())
                    .FirstOrDefault(c => c != null && c.enabled);
            }
        }

        /// <summary>A ray straight down from the camera's height onto the world point under the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var c = transform.position;
            var x = c.x - (position.y - Height / 2) * UnitsPerPixel;
            var z = c.z + (position.x - Width / 2) * UnitsPerPixel;
            return new Ray(new Vector3(x, c.y, z), Vector3.down);
        }

        /// <summary>The viewport runs from (0, 0) at the bottom left to (1, 1) at the top right.</summary>
        public Ray ViewportPointToRay(Vector3 position) { return ScreenPointToRay(new Vector3(position.x * Width, position.y * Height, 0)); }

        /// <summary>The screen point over a world point; z is its depth below the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(Width / 2 + (position.z - c.z) / UnitsPerPixel, Height / 2 - (position.x - c.x) / UnitsPerPixel, c.y - position.y);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    /// <summary>
    /// Knows the UI only through presses: a UI object pressed by the start holds a finger at its
    /// screen point (its RectTransform's anchoredPosition), and RaycastAll at that point hits it while
    /// the finger is down. A tap on the world hits no UI.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly Dictionary<GameObject, KeyValuePair<int, GameObject>> _pressed = new Dictionary<GameObject, KeyValuePair<int, GameObject>>();

        static EventSystem() { Engine.Resetting += () => _pressed.Clear(); }

        /// <summary>The first active event system of the scene.</summary>
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var f in Input.Current())
                if (f.ui != null && f.position == eventData.position) raycastResults.Add(new RaycastResult { gameObject = f.ui });
        }

        /// <summary>
        /// The start's part: a finger goes down on this UI object. The nearest object up from it with an
        /// active IPointerDownHandler gets OnPointerDown now; the finger shows in the next frame.
        /// </summary>
        public static void Press(GameObject target)
        {
            var position = target.transform is RectTransform rt ? rt.anchoredPosition : Vector2.zero;
            var finger = Input.Press(position, target);
            var receiver = Receiver<IPointerDownHandler>(target);
            _pressed[target] = new KeyValuePair<int, GameObject>(finger, receiver);
            var data = new PointerEventData(current) { position = position };
            if (receiver != null)
                foreach (var h in Handlers<IPointerDownHandler>(receiver)) Engine.Guard(() => h.OnPointerDown(data));
        }

        /// <summary>The start's part: the finger on this UI object lifts; the object that took the press gets OnPointerUp. False if it was not pressed.</summary>
        public static bool Release(GameObject target)
        {
            KeyValuePair<int, GameObject> press;
            if (!_pressed.TryGetValue(target, out press)) return false;
            _pressed.Remove(target);
            Input.Lift(press.Key);
            var position = target.transform is RectTransform rt ? rt.anchoredPosition : Vector2.zero;
            var data = new PointerEventData(current) { position = position };
            if (press.Value != null)
                foreach (var h in Handlers<IPointerUpHandler>(press.Value)) Engine.Guard(() => h.OnPointerUp(data));
            return true;
        }

        static GameObject Receiver<T>(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static IEnumerable<T> Handlers<T>(GameObject go)
        {
            return go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }
    }
}
