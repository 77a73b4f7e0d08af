using System;
using UnityEngine;

/// <summary>
/// Forwards Unity trigger messages to assignable callbacks. An unset callback is skipped.
/// </summary>
public class TriggerCallback : MonoBehaviour
{
    /// <summary>
    ///     Do on trigger enter.
    /// </summary>
    public Action<Collider> TriggerEnterAction;

    /// <summary>
    ///     Do on trigger stay.
    /// </summary>
    public Action<Collider> TriggerStayAction;

    /// <summary>
    ///     Do on trigger exit.
    /// </summary>
    public Action<Collider> TriggerExitAction;

    /// <summary>
    ///     OnTriggerEnter this instance.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        if (TriggerEnterAction != null)
            TriggerEnterAction(collider);
    }

    /// <summary>
    ///     OnTriggerStay this instance.
    /// </summary>
    private void OnTriggerStay(Collider collider)
    {
        if (TriggerStayAction != null)
            TriggerStayAction(collider);
    }

    /// <summary>
    ///     OnTriggerExit instance.
    /// </summary>
    private void OnTriggerExit(Collider collider)
    {
        if (TriggerExitAction != null)
            TriggerExitAction(collider);
    }
}
