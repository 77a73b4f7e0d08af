/*
 * Keeps a tower's health and fall on every client, and lets only the view's owner shoot. Damage
 * arrives through the SyncDamage RPC, which lowers Health, refreshes the bar and calls Fall once
 * Health reaches zero. Fall hides the model and, for a base, reports the match result and moves
 * the camera. Each FixedUpdate on the owner looks for the nearest living enemy in range at most
 * once per AttackInterval and spawns a networked FireBall aimed at it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tower (or a side's base). Every client applies the damage sent by SyncDamage; the owner of the
/// view shoots a tower FireBall at the nearest enemy in range. A destroyed base ends the match.
/// </summary>
public class Tower : MonoBehaviour
{
    public PhotonView PhotonViewObject;

    public bool IsSentinel;
    public bool IsBase;
    public bool IsDestroy;

    public double HealthMax = 1300;
    public double Health = 1300;
    public Slider HealthBar;

    /// <summary>In the units' range scale: a range of 700 reaches 700 / 18 world units.</summary>
    public float AttackRange = 700;
    public float AttackInterval = 1f;
    public int Level;
    public LayerMask TargetMask;
    public Transform FireBallPoint;
    public string FireBallPrefab = "TowerFireBall";

    public GameObject Selection;
    public GameObject Model;

    private float _lastShotTime;

    public void Select(bool isEnemy)
    {
        Selection.SetActive(true);
        Selection.GetComponent<Renderer>().material.color = isEnemy ? Color.red : Color.green;
    }

    public void Unselect()
    {
        Selection.SetActive(false);
    }

    [PunRPC]
    void SyncDamage(int photonId, double damage, int ownerId)
    {
        // After the fall, further damage is ignored, so Fall and a base's result run only once per
        // client.
        if (IsDestroy)
        {
            return;
        }
        // Health is clamped at zero: 100 health taking 250 damage becomes 0, not -150.
        Health = System.Math.Max(0, Health - damage);
        if (HealthBar)
        {
            HealthBar.maxValue = (float)HealthMax;
            HealthBar.value = (float)Health;
        }
        if (Health <= 0)
        {
            Fall();
        }
    }

    private void Fall()
    {
        IsDestroy = true;
        Model.SetActive(false);
        Unselect();
        if (IsBase)
        {
            FindObjectOfType<Winning>().Win(IsSentinel);
            var cameraMove = FindObjectOfType<TouchCameraMove>();
            if (cameraMove)
            {
                cameraMove.Win(transform.position);
            }
        }
    }

    private void FixedUpdate()
    {
        // The shot time is set only when a target is found, so an idle tower shoots as soon as an
        // enemy enters. After a shot at 10.0 s with an interval of 1, the next comes at 11.0 s at
        // the earliest.
        if (IsDestroy || !PhotonViewObject.isMine || Time.time < _lastShotTime + AttackInterval)
        {
            return;
        }
        var target = FindTarget();
        if (target == null)
        {
            return;
        }
        _lastShotTime = Time.time;
        var ball = PhotonNetwork.Instantiate(FireBallPrefab, FireBallPoint.position, Quaternion.identity, 0);
        ball.GetComponentInChildren<FireBall>().Init(target, Level);
    }

    /// <summary>The nearest living enemy unit in range, as the body its projectiles hit.</summary>
    private GameObject FindTarget()
    {
        GameObject nearest = null;
        float nearestDistance = float.MaxValue;
        // The range is divided by 18 to get world units: a range of 400 searches a sphere of
        // radius about 22.2.
        foreach (var hit in Physics.OverlapSphere(transform.position, AttackRange / 18f, TargetMask))
        {
            var characteristics = hit.GetComponentInParent<PlayerCharacteristics>();
            var controller = hit.GetComponentInParent<Controller>();
            var body = hit.GetComponentInParent<GeneralNPCScript>();
            if (characteristics == null || characteristics.IsSentinel == IsSentinel || controller == null || controller.IsDie || body == null)
            {
                continue;
            }
            float distance = Calc.GetSqrDistLinear(transform.position, hit.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                // The body's MainPlayer is kept, not the collider that was hit.
                nearest = body.MainPlayer;
            }
        }
        return nearest;
    }
}
