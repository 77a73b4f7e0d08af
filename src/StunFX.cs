/*
 * Spins the object about the downward axis at Speed * 5 degrees per second (25 with the default
 * Speed) while the component is enabled.
 */
using UnityEngine;

public class StunFX : MonoBehaviour
{
    private bool _isEnabledScript;
    public float Speed = 5;

    private void OnEnable()
    {
        _isEnabledScript = true;
    }

    private void OnDisable()
    {
        _isEnabledScript = false;
    }

    private void FixedUpdate()
    {
        if (_isEnabledScript)
        {
            transform.Rotate(Vector3.down, Speed * 5 * Time.deltaTime);
        }
    }

}
