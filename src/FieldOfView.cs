using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raised with every unit and object that the own side sees.
/// </summary>
public delegate void TargetsVisibilityChange(List<Transform> visibleTargets);

/// <summary>
/// A unit's vision: the targets (units and towers) within ViewRadius that no obstacle hides. Each
/// view of the own side registers with the FOGTransmitter while it is active.
/// </summary>
public class FieldOfView : MonoBehaviour
{
    public float ViewRadius = 40f;
    public LayerMask TargetMask;
    public LayerMask ObstacleMask;
    public LayerMask ObjectMask;

    /// <summary>The seeing unit's own collider, which always counts as seen.</summary>
    public Transform MyTransform;

    /// <summary>With KeepTargets on, TargetList holds the targets found last.</summary>
    public bool KeepTargets;
    public List<Transform> TargetList = new List<Transform>();

    public FreezeVision FreezeVision;

    private Controller _controller;

    private void Awake()
    {
        if (MyTransform != null)
        {
            _controller = MyTransform.GetComponentInParent<Controller>();
        }
    }

    private void OnEnable()
    {
        if (FOGTransmitter.Transmitter != null && !FOGTransmitter.Transmitter.fovClasses.Contains(this))
        {
            FOGTransmitter.Transmitter.fovClasses.Add(this);
        }
    }

    private void OnDisable()
    {
        if (FOGTransmitter.Transmitter != null)
        {
            FOGTransmitter.Transmitter.fovClasses.Remove(this);
        }
    }

    private void FixedUpdate()
    {
        RenderVision();
    }

    /// <summary>Puts the view where its unit stands.</summary>
    public void RenderVision()
    {
        if (FreezeVision != null)
        {
            FreezeVision.Render();
        }
    }

    /// <summary>The targets seen now, or null while the seeing unit is dead.</summary>
    public List<Transform> FindVisibleTargets()
    {
        if (_controller != null && _controller.IsDie)
        {
            return null;
        }
        var visible = Find(TargetMask);
        if (KeepTargets)
        {
            TargetList = visible;
        }
        return visible;
    }

    /// <summary>The other objects seen now, or null when this view looks for none.</summary>
    public List<Transform> FindVisibleObjects()
    {
        if (ObjectMask.value == 0 || (_controller != null && _controller.IsDie))
        {
            return null;
        }
        return Find(ObjectMask);
    }

    /// <summary>The seeing unit died: it keeps no targets.</summary>
    public void Die()
    {
        TargetList.Clear();
    }

    private List<Transform> Find(LayerMask mask)
    {
        var found = new List<Transform>();
        var eye = transform.position;
        foreach (var target in Physics.OverlapSphere(eye, ViewRadius, mask))
        {
            var toTarget = target.transform.position - eye;
            toTarget.y = 0;
            if (!Physics.Raycast(eye, toTarget.normalized, toTarget.magnitude, ObstacleMask))
            {
                found.Add(target.transform);
            }
        }
        return found;
    }
}
