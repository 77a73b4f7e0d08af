using UnityEngine;

/// <summary>
/// The frame rate (FPS) and the time of a frame in milliseconds (MS), smoothed over the last frames.
/// </summary>
public class FPSDisplay : MonoBehaviour
{
    public int FPS;
    public float MS;

    private float _deltaTime;

    private void Update()
    {
        _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.1f;
        MS = _deltaTime * 1000.0f;
        FPS = Mathf.RoundToInt(1.0f / _deltaTime);
    }
}
