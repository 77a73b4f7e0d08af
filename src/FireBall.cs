/*
 * Homing projectile driven by its owning client: Init gives it a target, and FixedUpdate steers it
 * toward that target on each physics step. A trigger hit on the target sends a SyncDamage RPC. The
 * owner broadcasts a buffered SetBoom blast and destroys the networked ball on a hit, on arrival,
 * or when the target is lost. Non-owners only run the 3-second timeout for balls that were never
 * started. Tower shots credit damage to the ball's own view; other shots use HeroPhotonView and
 * the damage passed to Init.
 */
using UnityEngine;

public class FireBall : MonoBehaviour
{
    public PhotonView PhotonViewObject;
    public PhotonView HeroPhotonView;

    public GameObject TargetEnemy;
    public Vector3 TargetPoint;

    public float SpeedOfMoving = 15;

    public bool IsStarted;

    public bool IsTower = true;

    public GameObject Boom;

    private int _level;
    private double _damage;

    /// <summary>
    /// Set once FixedUpdate has already handled the blast and destroy, so a trigger hit that
    /// follows only sends damage.
    /// </summary>
    private bool _isDestroyEarly;
    private float _startTime;
    public void Init(GameObject enemy, int level = 0, double damage = 0)
    {
        TargetEnemy = enemy;
        TargetPoint = enemy.transform.position;

        this.IsStarted = true;
        this._level = level;
        this._damage = damage;
    }

    void Start()
    {
        if (IsTower)
        {
            // Tower shots have no hero, so damage is credited to the ball's own view ID.
            HeroPhotonView = PhotonViewObject;
        }

        _startTime = Time.time;
    }
    void OnTriggerEnter(Collider target)
    {
        if (PhotonViewObject == null)
            return;

        if (PhotonViewObject.isMine)
        {
            if (target.gameObject == TargetEnemy)
            {
                var targetView = TargetEnemy.GetComponentInParent<PhotonView>();
                // Tower damage is random, Range(100, 120) at level 0 and Range(142, 182)
                // otherwise, converted to double; other shots use the damage given to Init.
                targetView.RPC("SyncDamage", PhotonTargets.AllBuffered, targetView.viewID, IsTower ? System.Convert.ToDouble(UnityEngine.Random.Range(100f + (_level == 0 ? 0 : 42), 120f + (_level == 0 ? 0 : 62))) : _damage, 
                    HeroPhotonView.viewID);

                if (!_isDestroyEarly)
                {
                    PhotonViewObject.RPC("SetBoom", PhotonTargets.AllBuffered, transform.position);

                    PhotonNetwork.Destroy(PhotonViewObject);
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (!IsStarted)
        {
            // A ball that was never started blows up 3 seconds after Start. Only its owner sends
            // the blast, once for everyone.
            if (Time.time >= _startTime + 3)
            {
                if (PhotonViewObject.isMine)
                {
                    PhotonViewObject.RPC("SetBoom", PhotonTargets.AllBuffered, transform.position);
                    PhotonNetwork.Destroy(PhotonViewObject);

                }
                else
                {
                    Destroy(PhotonViewObject.gameObject);
                }
            }
        }

        if (!PhotonViewObject.isMine)
            return;

        if (IsStarted)
        {
            // Ends the flight when the target is gone, when the point was never set, or when the
            // Calc.GetSqrDistLinear value to the point drops below 3.
            if (TargetEnemy == null || TargetPoint == Vector3.zero || Calc.GetSqrDistLinear(transform.position, TargetPoint) < 3)
            {
                if (PhotonNetwork.connected)
                {
                    PhotonViewObject.RPC("SetBoom", PhotonTargets.AllBuffered, transform.position);

                    PhotonNetwork.Destroy(PhotonViewObject);

                }

                // Set even when disconnected, so the trigger will not try the blast later.
                _isDestroyEarly = true;
            }
            else
            {
                TargetPoint = TargetEnemy.transform.position;
            }

            transform.LookAt(TargetPoint);

            // Inside FixedUpdate, deltaTime is the fixed step; at speed 15 and a 0.02 s step the
            // ball moves 0.3 units per step.
            float step = SpeedOfMoving * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, TargetPoint, step);
        }
    }
}
