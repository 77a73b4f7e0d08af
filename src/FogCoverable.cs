using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit's fog renderer: enabled only while the own side sees the unit's RaycastCollider.
/// </summary>
public class FogCoverable : MonoBehaviour
{
    public CapsuleCollider RaycastCollider;

    private Renderer _renderer;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    private void OnEnable()
    {
        FOGTransmitter.OnTargetsVisibilityChange += OnVisibilityChange;
    }

    private void OnDisable()
    {
        FOGTransmitter.OnTargetsVisibilityChange -= OnVisibilityChange;
    }

    private void OnVisibilityChange(List<Transform> visibleTargets)
    {
        _renderer.enabled = visibleTargets.Contains(RaycastCollider.transform);
    }
}
