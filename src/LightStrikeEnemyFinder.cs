/*
 * Lands a light strike on each client from a three-element PhotonFX payload of position, stun time
 * and damage. FixedUpdate starts the strike once the payload appears, and Init moves this object
 * to the point and shows the effect. 0.3 s later, only the owning client damages and stuns the
 * enemies found in range, one time. OnDisable resets the state and has the owner erase the
 * payload, so the next enable waits for new data.
 */
using UnityEngine;

public class LightStrikeEnemyFinder : MonoBehaviour
{
    public Controller PlayerController;
    public LayerMask KillMask;
    public int AttackRange = 225;
    public GameObject LightStrikeArrayFX;
    public PhotonView PhotonViewObject;
    public const int TargetPositionInd = 0;
    public const int StunTimeInd = 1;
    public const int DamageInd = 2;
    public bool IsStarted;
    public PhotonFX PhotonFXObject;
    private double _damage;
    private double _stunTime;
    private float _startedTime;
    private bool _isStoppedDamage;

    public void Init(Vector3 targetPosition)
    {
        // Stun and damage are unboxed as double, so the payload must carry them as doubles.
        _stunTime = (double) PhotonFXObject.OnSyncData[StunTimeInd];
        _damage = (double) PhotonFXObject.OnSyncData[DamageInd];
        transform.position = targetPosition;
        LightStrikeArrayFX.SetActive(true);
        IsStarted = true;
        _startedTime = Time.time;
    }

    private void FixedUpdate()
    {
        if (!IsStarted && PhotonFXObject.OnSyncData != null)
        {
            Init((Vector3) PhotonFXObject.OnSyncData[TargetPositionInd]);
        }

        if (!IsStarted)
        {
            return;
        }
        
        if (!PhotonViewObject.isMine || _isStoppedDamage)
        {
            return;
        }

        if (Time.time > _startedTime + 0.3)
        {
            // AttackRange / 35 is integer division: 225 / 35 gives a radius of 6, not about 6.4.
            var killColliders = Physics.OverlapSphere(transform.position, AttackRange / 35, KillMask);
            foreach (var killCollider in killColliders)
            {
                var hitTransform = killCollider.transform;
                if (hitTransform.name == "TowerShower")
                {
                    continue;
                }

                var targetController = hitTransform.GetComponentInParent<Controller>();
                // Colliders without a Controller, dead units and units on the caster's own side
                // are skipped.
                if (!targetController || targetController.IsDie ||
                    targetController.Characteristics.IsSentinel == PlayerController.Characteristics.IsSentinel)
                {
                    continue;
                }

                var attackerId = PlayerController.PhotonViewObject.viewID;
                var photonView = targetController.PhotonViewObject;
                photonView.RPC("SyncDamage", PhotonTargets.AllBuffered, photonView.viewID, _damage, attackerId);
                photonView.RPC("SetDebuff", PhotonTargets.AllBuffered, "stun", _stunTime, attackerId);
            }

            // This flag is set after one sweep, so the damage is applied once per strike.
            _isStoppedDamage = true;
        }
    }

    private void OnDisable()
    {
        LightStrikeArrayFX.SetActive(false);
        IsStarted = false;
        _isStoppedDamage = false;
        if (PhotonViewObject.isMine)
        {
            PhotonViewObject.RPC("SyncOneTimeDataErase", PhotonTargets.AllBuffered);
        }
    }
}
