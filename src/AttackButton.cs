using System;
using UnityEngine;

/// <summary>
/// The attack-nearest button: runs what the local hero set as AttackNearAction.
/// </summary>
public class AttackButton : MonoBehaviour
{
    public static AttackButton AttackBtn;

    public Action AttackNearAction;

    private void Awake()
    {
        AttackBtn = this;
    }

    public void AttackNear()
    {
        if (AttackNearAction != null)
        {
            AttackNearAction();
        }
    }
}
