// Stand-in for the CnControls on-screen joystick library (not the library itself): the start's
// `stick` command holds the joystick; the axes are read as the library's scripts read them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CnControls
{
    /// <summary>The virtual axes that the joysticks set; an axis nobody set reads 0.</summary>
    public static class CnInputManager
    {
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static CnInputManager() { Engine.Resetting += () => _axes.Clear(); }

        public static float GetAxis(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        internal static void SetAxis(string axisName, float value) { _axes[axisName] = value; }
    }

    /// <summary>
    /// A joystick on the screen: held, it sets the Horizontal and Vertical axes; let go, it sets them
    /// back to 0 and raises StoppedJoystickEvent.
    /// </summary>
    public class SimpleJoystick : MonoBehaviour
    {
        public event Action StoppedJoystickEvent;
        bool _held;

        /// <summary>
        /// The start's part: the stick held at these axes (each from −1 to 1), a finger on the
        /// joystick as on any UI; (0, 0) lets it go.
        /// </summary>
        public void Hold(float horizontal, float vertical)
        {
            if (horizontal == 0 && vertical == 0)
            {
                if (!_held) return;
                _held = false;
                EventSystem.Release(gameObject);
                CnInputManager.SetAxis("Horizontal", 0);
                CnInputManager.SetAxis("Vertical", 0);
                StoppedJoystickEvent?.Invoke();
                return;
            }
            if (!_held) EventSystem.Press(gameObject);
            _held = true;
            CnInputManager.SetAxis("Horizontal", Mathf.Clamp(horizontal, -1, 1));
            CnInputManager.SetAxis("Vertical", Mathf.Clamp(vertical, -1, 1));
        }
    }
}
