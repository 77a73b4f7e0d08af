/*
 * Drives one networked unit (a hero, creep or bot). The owning client steers a NavMeshAgent toward
 * a point or a followed target, starts and paces attacks, and applies timed debuffs. Changes to
 * its state flags go to every client through buffered Photon RPCs. Each physics step the owner
 * runs CheckForMoving, then SyncVars, then UpdateDebuffs, while every client runs CheckDie.
 * Move(Vector3) and Move(Transform) only set the target and the agent destination; CheckForMoving
 * then decides each step whether to keep walking, stop or attack, and InitAttack sends one hit at
 * the current target when it is called.
 */
using Assets.Scripts.General.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Agent, Obstacle, Characteristics, Animator, StunFX, the selection rings and RuntimeAnimator are
/// used without null checks, so each must be assigned; OnEnable looks up the PhotonView on this
/// object or a parent.
/// </summary>
public class Controller : MonoBehaviour
{
    public RuntimeAnimatorController RuntimeAnimator;
    public Transform FireBallPoint;
    public PlayerCharacteristics LastEnemyHitCharacteristics;

    [Header("Selecting Rings")]
    public GameObject SelectAlly;
    public GameObject SelectEnemy;
    /// <summary>
    /// While true, CheckForMoving never starts an attack, and Move(Transform) always sets a
    /// destination, using the target's pivot without the capsule or FogCoverable adjustments.
    /// </summary>
    public bool IsAttackPaused;
    /// <summary>
    /// Set to a new value from Core.CreateUniqueHash after every InitAttack call, even when no
    /// damage was sent.
    /// </summary>
    public ulong DamagedStamp;

    /// <summary>
    /// IsStunned blocks the movement branch of CheckForMoving; the stun debuff sets it together
    /// with IsStun and IsFxStun and clears all three when the last listed stun ends.
    /// </summary>
    public bool IsStunned;
    /// <summary>
    /// The Last* values are the states last sent by SyncVars; while connected, each one differs
    /// from its live field only until the next physics step.
    /// </summary>
    public bool LastIsStunned;
    public bool LastIsStun;
    public bool LastIsFxStun;

    /// <summary>
    /// Any nonzero value stops CheckForMoving from steering or attacking; SyncVars sends it to
    /// other clients as a double.
    /// </summary>
    public int Skill;
    public bool IsMoving;
    public bool IsAttack;
    public bool IsStun;
    private bool _isFxStun = false;

    public GameObject GoldDropPrefab;

    public GameObject StunFX;
    public List<GameObject> SFXSet;

    /// <summary>
    /// Picks the clip named "Attack" plus this number in CalculateAttackSpeed; it toggles between 1
    /// and 2 when an attack starts and is re-rolled within 1..AttackMaxAnim between hits.
    /// </summary>
    public int AttackIndex;
    private bool _isDie;

    public int LastSkill;
    public bool LastIsMoving;
    public bool LastIsAttack;
    public int LastAttackIndex;
    public bool LastIsDie;

    public PlayerAudio PlayerAudio;
    public AnimatorClass Animator;
    public NavMeshAgent Agent;
    public GameObject Obstacle;
    public PlayerCharacteristics Characteristics;
    public PhotonView PhotonViewObject;
    public PhotonTransformView PhotonTransformObject;

    private int _sfxIndex;

    /// <summary>
    /// The current target; null means the unit follows nothing.
    /// </summary>
    private Transform _followingTransform;
    /// <summary>
    /// These two remember an ally the unit stopped next to and where that ally stood, so
    /// CheckForMoving can resume following once the ally moves away.
    /// </summary>
    private Transform _lastFollowingTransform;
    private Vector3 _lastFollowingPosition;
    /// <summary>
    /// Compared against squared distances, so 9 means 3 world units.
    /// </summary>
    private double _distanceToMinWalk = 9d;
    /// <summary>
    /// Time.time when the current AttackIndex was chosen; the next change waits _attackDotaSpeed
    /// seconds from it.
    /// </summary>
    private float _changeAttackTime;
    /// <summary>
    /// Time.time at which the unit died, or 0 while alive; CheckDie removes the unit 3 seconds
    /// after it.
    /// </summary>
    private float _timeToDie;
    /// <summary>
    /// Seconds between attack-index changes, rewritten by CalculateAttackSpeed on every step of an
    /// attack.
    /// </summary>
    private float _attackDotaSpeed;
    /// <summary>
    /// Set by InitAttack and cleared whenever an attack starts, a move is ordered or the index
    /// changes, so the index can only change after InitAttack has run for the current clip.
    /// </summary>
    private bool _isWaitingForEndingAnimation;
    private GameObject _startPoint;
    /// <summary>
    /// True from the step the stun teardown runs until the first step the unit is neither dead nor
    /// stunned, so each half of the stun handling runs once per stun.
    /// </summary>
    private bool _isStunStarted;




    private float _lastUpdateTransform;
    private float _syncTime = 0f;
    private float _lastSynchronizationTime = 0f;
    private float _syncDelay = 0f;

    /// <summary>
    /// Local flag recording that the agent has been running, so the agent is swapped for the
    /// Obstacle only once per stop; IsMoving is the synced walking state.
    /// </summary>
    private bool _isMoving = false;
    private FieldOfView _fieldOfView;
    private PlayerMovement _playerMovement;
    private float _timeForUnfreeze;
    private float _lastTimeStun;
    private float _lastTimeSlowedAttack;
    private bool _isLose;
    private double _lastSpeedOfMove;
    public float AnimatorSpeed = 1f;
    /// <summary>
    /// UpdateDebuffs applies each entry once and then rewrites it with the used flag set. "slow"
    /// and "slowAttack" values are percents, "slowAttackCoolDown" packs a percent and a fraction,
    /// and a "stun" value is its length until it is applied.
    /// </summary>
    public List<KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>> ListOfDebuffs = new List<KeyValuePair<KeyValuePair<int, string>     /*IntPhotonOwnerId, StrTypeOfDebuff*/,
                                                                                                                                   KeyValuePair<double /*DblValueOfDebuff*/, bool /*BooIsUsedAlready*/>>>();
    /// <summary>
    /// Local transform values last published for heroes by CheckForMoving.
    /// </summary>
    private Vector3 _lastTransformPosition;
    private Quaternion _lastTransformRotation;
    private NavMeshPath _path;
    /// <summary>
    /// Last point passed to Move(Vector3), used to ignore a repeated order for the same point while
    /// moving.
    /// </summary>
    private Vector3 _navmeshPoint;

    // Getters and Setters
    public bool IsFxStun
    {
        get { return _isFxStun; }
        set
        {
            // Setting the flag also shows or hides StunFX in the same call.
            _isFxStun = value;
            StunFX.SetActive(value);
        }
    }
    public bool IsDie
    {
        get
        {
            return _isDie;
        }

        set
        {
            // Only the first true records the death time, so setting true again does not delay
            // CheckDie; false clears the time, so a later death starts a new 3-second count.
            if (value && _timeToDie.Equals(0))
            {
                _timeToDie = Time.time;
            }
            else if (!value)
            {
                _timeToDie = 0;
            }
            _isDie = value;
        }
    }

    void OnEnable()
    {
        _lastSpeedOfMove = 0;
        // The PhotonView may sit on a parent object; whether it is owned here decides if this
        // client steers the unit.
        PhotonViewObject = GetComponentInParent<PhotonView>();
        PhotonTransformObject = PhotonViewObject.GetComponent<PhotonTransformView>();
        _playerMovement = GetComponent<PlayerMovement>();
        IsAttack = false;
        IsMoving = false;
        IsStunned = false;

        IsDie = false;
        IsStun = false;
        _timeToDie = 0;
        _followingTransform = null;        //  null means stop
        _lastFollowingTransform = null;
        _lastFollowingPosition = Vector3.zero;

        Agent.updateRotation = true;
        Agent.updatePosition = true;
        // On clients that do not own the unit the agent stays disabled, so it never moves the
        // transform there.
        if (!PhotonViewObject.isMine)
        {
            Agent.enabled = false;
        }
        else
        {
            if (!Characteristics.IsCreep)
            {
                // The camera jumps to the owned hero as soon as it is enabled.
                AvatarClick.CameraJumpFast(transform.position);
            }
        }

        // Sends 15 times in second
        PhotonNetwork.sendRate = 15;
        PhotonNetwork.sendRateOnSerialize = 15;

        // Only the owner's hero binds the attack button to AttackNearUnit and gets _fieldOfView,
        // which AttackNearUnit needs; KeepTargets is switched on for that field of view.
        if (PhotonViewObject.isMine && !Characteristics.IsCreep)
        {
            PhotonConnector.Connector.WaitingForReConnecting = false;
            AttackButton.AttackBtn.AttackNearAction = AttackNearUnit;
            _fieldOfView = Characteristics.Vision.GetComponent<FieldOfView>();
            _fieldOfView.KeepTargets = true;
        }
    }

    // FixedUpdate is called when Physics is calculating
    private void FixedUpdate()
    {
        if (PhotonViewObject.isMine)
        {
            CheckForMoving();
            SyncVars();
            UpdateDebuffs();
        }

        // Runs on every client, so each one removes its own copy of a dead unit after the delay.
        CheckDie();
    }

    private void CheckDie()
    {
        // Fires once the unit has been dead for more than 3 seconds; deactivating the object stops
        // FixedUpdate, so each death is handled once, until OnEnable resets IsDie.
        if (IsDie && _timeToDie > 0 && Time.time > _timeToDie + 3)
        {
            if (Characteristics.IsCreep && !Characteristics.IsBot)
            {
                // The lane is read from the name: "TOP" gives the suffix "Top", "BOTTOM" gives
                // "Bottom", and anything else gives none; for example, a unit named creep_top_3
                // goes to a finish point ending in Top.
                string creepName = PhotonViewObject.gameObject.name.ToUpper();
                int creepNodeType = creepName.Contains("TOP") ? 1 :
                                    creepName.Contains("BOTTOM") ? 2 : 0;
                string creepSuffix = creepNodeType == 1 ? "Top" :
                                     creepNodeType == 2 ? "Bottom" : string.Empty;
                // A sentinel creep is pooled at the Dire-named finish point and any other creep at
                // the Sent-named one; the third AddToPool argument is true for ranged creeps.
                GameObject creepEndPoint = GameObject.Find(Characteristics.IsSentinel ? "FinishPointDireLong" + creepSuffix : "FinishPointSentLong" + creepSuffix);
                gameObject.SetActive(false);
                ReSpawn reSpawnScript = creepEndPoint.GetComponent<ReSpawn>();
                reSpawnScript.AddToPool(PhotonViewObject.gameObject, false, !Characteristics.IsMelee);
            }
            else if (Characteristics.IsCreep && Characteristics.IsBot)
            {
                GameObject botSpawner = GameObject.Find(Characteristics.IsSentinel ? "BotSpawnerSent" : "BotSpawner");
                gameObject.SetActive(false);
                // The bot is handed to its side's spawner together with the time it was removed.
                botSpawner.GetComponent<ReSpawn>().BotsToRespawn.Add(PhotonViewObject.gameObject, Time.time);
            }
            else if (PhotonViewObject.isMine)
            {
                // Heroes, owned or not, are deactivated and their PhotonView object is unparented;
                // both branches do the same.
                gameObject.SetActive(false);
                PhotonViewObject.transform.parent = null;
            }
            else
            {
                gameObject.SetActive(false);
                PhotonViewObject.transform.parent = null;
            }
        }
    }


    /// <summary>
    /// Each changed value goes out as a SyncData RPC carrying a name, a bool and a double. Flags
    /// send 0 in the double, while Skill and AttackIndex ride in the double with false in the bool.
    /// AllBuffered also keeps each call on the server, so players who join later replay the
    /// history.
    /// </summary>
    private void SyncVars()
    {
        bool isConnected = PhotonNetwork.connected;
        // While the client is offline the Last* copies are kept, so each change is sent once it
        // is connected again.
        if (!isConnected)
        {
            return;
        }
        if (LastIsFxStun != IsFxStun)
        {
            LastIsFxStun = IsFxStun;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "FxStun", IsFxStun, (double)0);
            }
        }

        if (LastIsStunned != IsStunned)
        {
            LastIsStunned = IsStunned;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Stunned", IsStunned, (double)0);
            }
        }

        if (LastSkill != Skill)
        {
            LastSkill = Skill;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Skill", false, (double)Skill);
            }
        }

        if (LastIsMoving != IsMoving)
        {
            LastIsMoving = IsMoving;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Move", IsMoving, (double)0);
            }
        }

        if (LastIsStun != IsStun)
        {
            LastIsStun = IsStun;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Stun", IsStun, (double)0);
            }
        }

        if (LastIsAttack != IsAttack)
        {
            LastIsAttack = IsAttack;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Attack", IsAttack, (double)0);
            }
        }

        if (LastAttackIndex != AttackIndex)
        {
            LastAttackIndex = AttackIndex;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Index", false, (double)AttackIndex);
            }
        }

        if (LastIsDie != IsDie)
        {
            LastIsDie = IsDie;
            if (isConnected)
            {
                PhotonViewObject.RPC("SyncData", PhotonTargets.AllBuffered, "Die", IsDie, (double)0);
            }
        }

    }

    /// <summary>
    /// Runs only on the owner. While the unit is alive, unstunned and Skill is 0, it updates agent
    /// speed, resumes following a remembered ally, checks the target, starts or ends an attack,
    /// paces attack clips and parks the agent when stopped. On the first stunned step it tears
    /// movement down instead. It then publishes the transform for heroes and re-enables the agent
    /// when a stun ends.
    /// </summary>
    private void CheckForMoving()
    {
        if (!IsDie && !IsStunned && Skill.Equals(0))
        {
            // Agent speed is rewritten only when SpeedOfMove changes, for example after a slow;
            // SpeedOfMove 300 gives an agent speed of 7.5.
            if (!Characteristics.Model.SpeedOfMove.Equals(_lastSpeedOfMove))
            {
                _lastSpeedOfMove = Characteristics.Model.SpeedOfMove;
                Agent.speed = Convert.ToSingle(Characteristics.Model.SpeedOfMove / 40);
            }

            // A remembered ally that has left the spot where it stood is followed again once it is
            // more than 3 units away.
            if (_lastFollowingTransform != null && _lastFollowingPosition != _lastFollowingTransform.position)
            {
                Vector3 lastFollowingPoint = _lastFollowingPosition;
                CapsuleCollider lastFollowingCapsule = _lastFollowingTransform.GetComponent<CapsuleCollider>();
                if (lastFollowingCapsule)
                {
                    // Distances are measured to the nearest point on the capsule bounds, so large
                    // units count from their edge.
                    lastFollowingPoint = lastFollowingCapsule.ClosestPointOnBounds(transform.position);
                }
                float lastSqrDist = Calc.GetSqrDistLinear(transform.position, lastFollowingPoint);
                if (lastSqrDist > _distanceToMinWalk)
                {
                    Move(_lastFollowingTransform);
                }
            }

            if (_followingTransform != null)
            {
                // Units are recognised by a Controller in a parent, and towers by a transform
                // named TowerShower whose parent holds a Tower among its children.
                Controller followingControllerScript = _followingTransform.GetComponentInParent<Controller>();
                PlayerCharacteristics followingPlayerCharacteristicsScript = null;
                Tower followingTowerScript = null;
                if (followingControllerScript)
                {
                    followingPlayerCharacteristicsScript = followingControllerScript.GetComponent<PlayerCharacteristics>();
                }
                else if (_followingTransform.name == "TowerShower")
                {
                    followingTowerScript = _followingTransform.parent.GetComponentInChildren<Tower>();
                }

                // A dead unit or destroyed tower ends the chase, and the owner's hero then picks
                // the next enemy with AttackNearUnit.
                if ((followingControllerScript != null && followingControllerScript.IsDie) || (followingTowerScript != null && followingTowerScript.IsDestroy))
                {
                    _followingTransform = null;
                    _lastFollowingTransform = null;
                    _lastFollowingPosition = Vector3.zero;
                    if (PhotonViewObject.isMine && !Characteristics.IsCreep)
                        AttackNearUnit();

                    return;
                }

                Vector3 followingTransformPosition = _followingTransform.position;
                CapsuleCollider followingCapsule = _followingTransform.GetComponent<CapsuleCollider>();
                if (followingCapsule)
                {
                    followingTransformPosition = followingCapsule.ClosestPointOnBounds(transform.position);
                }

                float sqrDist = Calc.GetSqrDistLinear(transform.position, followingTransformPosition);
                // An attack starts inside AttackRange/18 but only stops beyond AttackRange/16, so
                // a target drifting between the two is still attacked; with AttackRange 180 that
                // is 10 and 11.25 units, compared as squares 100 and about 126.6.
                float attackRange = (Characteristics.Model.AttackRange / 18f);
                float followRange = (Characteristics.Model.AttackRange / 16f);
                if (sqrDist <= (attackRange * attackRange) && !IsAttack && !IsAttackPaused)
                {
                    if (followingPlayerCharacteristicsScript || followingTowerScript)
                    {
                        // Only a unit or tower of the other side is attacked: the agent is halted
                        // and the index toggled, for example from 1 to 2, so the new clip differs
                        // from the last one.
                        if ((followingPlayerCharacteristicsScript && followingPlayerCharacteristicsScript.IsSentinel != Characteristics.IsSentinel) ||
                            (followingTowerScript && followingTowerScript.IsSentinel != Characteristics.IsSentinel))
                        {
                            if (Agent.enabled)
                            {
                                Agent.SetDestination(transform.position);
                                Agent.velocity = Vector3.zero;
                            }
                            AttackIndex = (AttackIndex == 1 ? 2 : 1);
                            IsAttack = true;
                            _isWaitingForEndingAnimation = false;
                            _changeAttackTime = Time.time;
                        }
                        else
                        {
                            // The unit stops next to an ally only within 3 units and once the
                            // agent has come to rest; Move(transform.position) clears the
                            // following fields, so the ally is stored again afterwards to be
                            // resumed later.
                            if (sqrDist <= _distanceToMinWalk)
                            {
                                if (Agent.velocity == Vector3.zero)
                                {
                                    Transform lastFollowingTransform = _followingTransform;
                                    Vector3 lastFollowingPosition = _followingTransform.position;
                                    Move(transform.position);
                                    _lastFollowingTransform = lastFollowingTransform;
                                    _lastFollowingPosition = lastFollowingPosition;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A target in range that is neither a unit nor a tower makes the unit stop
                        // and drop it.
                        Move(transform.position);
                        return;
                    }
                }
                else if (sqrDist >= (followRange * followRange))
                {
                    IsAttack = false;
                }

                if (!IsAttack)
                {
                    // A unit target is chased while the Renderer on its FogShower child is
                    // enabled; once that Renderer is disabled the unit stops and drops the target.
                    // Towers and other targets are always chased.
                    bool isNoVision = true;
                    if (followingPlayerCharacteristicsScript != null)
                    {
                        Transform fogShower = followingPlayerCharacteristicsScript.transform.Find("FogShower");
                        if (!fogShower.GetComponent<Renderer>().enabled)
                        {
                            isNoVision = false;
                        }
                    }

                    if (isNoVision)
                    {
                        Move(_followingTransform);
                    }
                    else
                    {
                        Move(transform.position);
                        return;
                    }
                }
            }
            else
            {
                // With no target, any running attack ends.
                if (IsAttack)
                {
                    IsAttack = false;
                }
            }

            if (_followingTransform != null && IsAttack)
            {
                // Faces the target on the horizontal plane by looking at its position placed at
                // this unit's height.
                transform.LookAt(new Vector3(_followingTransform.position.x, transform.position.y, _followingTransform.position.z));
                CalculateAttackSpeed();
                // The index changes only after InitAttack has set the waiting flag and
                // _attackDotaSpeed seconds have passed; a repeated roll is forced to differ, so
                // with AttackMaxAnim 3 a repeated 3 becomes 1 and a repeated 1 becomes 2.
                if (Time.time >= _changeAttackTime + _attackDotaSpeed && _isWaitingForEndingAnimation)
                {
                    int lastAttackIndex = AttackIndex;
                    AttackIndex = UnityEngine.Random.Range(1, Characteristics.Model.AttackMaxAnim + 1);
                    if (lastAttackIndex == AttackIndex)
                    {
                        AttackIndex = (AttackIndex == 1 ? 2 : 1);
                    }
                    _changeAttackTime = Time.time;
                    _isWaitingForEndingAnimation = false;
                }
            }

            // Once stopped with no target, or while attacking, the agent is switched off and the
            // Obstacle object on, only once per stop thanks to _isMoving; the synced IsMoving
            // stays false while attacking.
            if (Agent.velocity == Vector3.zero && (_followingTransform == null || IsAttack))
            {
                if (_isMoving && Agent.enabled)
                {
                    Agent.enabled = false;
                    Obstacle.SetActive(true);
                    _isMoving = false;
                }
                IsMoving = false;
            }
            else
            {
                if (!IsAttack)
                {
                    IsMoving = true;
                }
                _isMoving = true;
            }
        }
        else if (IsStunned && !_isStunStarted)
        {
            // On the first stunned step, motion and target are cleared and the agent is warped
            // onto the current position and switched off, so the unit stops where it stands and
            // the Obstacle takes over.
            IsMoving = false;
            IsAttack = false;
            Animator.PlayerAnimator.speed = 1;
            _isWaitingForEndingAnimation = false;

            _followingTransform = null;        //  null means stop
            _lastFollowingTransform = null;
            _lastFollowingPosition = Vector3.zero;

            Agent.Warp(transform.position);
            Agent.velocity = Vector3.zero;
            Agent.enabled = false;
            Obstacle.SetActive(true);

            _isStunStarted = true;
        }

        // Only heroes publish their local position and rotation to this client's player custom
        // properties, and only when these change; creeps owned here skip it.
        if (transform.localPosition != _lastTransformPosition)
        {
            if (!Characteristics.IsCreep)
            {
                PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "CurrentPosition", transform.localPosition);
            }
            _lastTransformPosition = transform.localPosition;
        }
        if (transform.localRotation != _lastTransformRotation)
        {
            if (!Characteristics.IsCreep)
            {
                PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "CurrentRotation", transform.localRotation);
            }
            _lastTransformRotation = transform.localRotation;
        }

        // This also runs on steps where the movement branch was skipped, so the agent comes back
        // on the first step the unit is free again.
        if (!IsDie && !IsStunned && _isStunStarted)
        {
            _isStunStarted = false;
            Obstacle.SetActive(false);
            Agent.enabled = true;
        }
    }

    /// <summary>
    /// Sends one hit at the current target: melee units use a SyncDamage RPC on the target's
    /// PhotonView, and ranged units spawn a network fireball. Setting _isWaitingForEndingAnimation
    /// lets CheckForMoving pick the next attack clip once the interval has passed. With no target
    /// the method returns at once.
    /// </summary>
    public void InitAttack()
    {
        if (_followingTransform == null)
        {
            return;
        }
        _isWaitingForEndingAnimation = true;
        // Damage is the base damage plus, when the delegate is set, an extra amount computed for
        // the target object; for example, 50 base and a delegate returning 10 gives 60.
        double damage = Characteristics.GetDamage() + (Characteristics.GetAdditionalDynamicDamage != null ? Characteristics.GetAdditionalDynamicDamage.Invoke(_followingTransform.gameObject) : 0);
        if (Characteristics.IsMelee)
        {
            if (PhotonNetwork.connected)
            {
                // The RPC goes to the PhotonView found on or above the target and carries the
                // target's view ID, the damage and this unit's view ID.
                PhotonView followingPhotonView = _followingTransform.gameObject.GetComponentInParent<PhotonView>();
                followingPhotonView.RPC("SyncDamage", PhotonTargets.AllBuffered,
                                        followingPhotonView.viewID,
                                        damage,
                                        PhotonViewObject.viewID);
            }

        }
        else
        {
            if (PhotonNetwork.connected)
            {
                // Non-bot creeps spawn their side's creep fireball; heroes and bots spawn the
                // prefab named HEROFIREBALL plus the upper-cased picked hero name, which
                // PhotonNetwork.Instantiate must be able to load. The fireball starts at
                // FireBallPoint when it is set, or else at the unit, turned -90 degrees about X.
                GameObject fireBallObject = (Characteristics.IsCreep && !Characteristics.IsBot) ?
                                 PhotonNetwork.Instantiate(Characteristics.IsSentinel ? "CreepFireBallSent" : "CreepFireBallDire",
                                 FireBallPoint ? FireBallPoint.position : transform.position,
                                 Quaternion.AngleAxis(-90, Vector3.right), 0)
                                 :
                                 PhotonNetwork.Instantiate("HEROFIREBALL" + GetComponent<GeneralPlayerSettings>().PickedHero.name.ToUpper(),
                                 FireBallPoint ? FireBallPoint.position : transform.position,
                                 Quaternion.AngleAxis(-90, Vector3.right), 0);
                FireBall fireBall = fireBallObject.GetComponentInChildren<FireBall>();
                GameObject receiver = null;

                if (_followingTransform == null)
                {
                    PhotonNetwork.Destroy(fireBallObject);
                    return;
                }

                //Gets GameObject depending on that attacker what he is attack tower or not
                if (_followingTransform.name == "TowerShower")
                {
                    receiver = _followingTransform.parent.gameObject;
                }
                else
                {
                    // For units, the receiver is the MainPlayer of the GeneralNPCScript above the
                    // target, not the hit transform; the fireball is initialised only when a
                    // receiver is found.
                    GeneralNPCScript npcScript = _followingTransform.GetComponentInParent<GeneralNPCScript>();
                    if (npcScript != null)
                    {
                        receiver = npcScript.MainPlayer;
                    }
                }

                if (receiver)
                {
                    fireBall.Init(receiver, 0, damage);
                    fireBall.HeroPhotonView = PhotonViewObject;
                }

            }
        }
        DamagedStamp = Core.CreateUniqueHash();
    }

    /// <summary>
    /// Walks to a point and drops any target. Passing the unit's own position while moving acts as
    /// a stop, a repeated order for the point already being walked to is ignored, and a dead unit
    /// ignores every order.
    /// </summary>
    public void Move(Vector3 point)
    {
        if (point == transform.position && IsMoving)
        {
            IsMoving = false;
            IsAttack = false;
            _followingTransform = null;        //  null means stop
            _lastFollowingTransform = null;
            _lastFollowingPosition = Vector3.zero;
        }
        if (_navmeshPoint == point && IsMoving && point != transform.position)
            return;

        if (IsDie)
        {
            return;
        }
        Animator.PlayerAnimator.speed = 1;
        // AnimatorSpeed scales with move speed; SpeedOfMove 300 gives about 1.15.
        AnimatorSpeed = (float)Characteristics.Model.SpeedOfMove / 260f;
        IsMoving = true;
        IsAttack = false;
        // The selection is cleared only when a target was being followed, which is checked before
        // the target is dropped below.
        if (_playerMovement && _followingTransform != null)
        {
            _playerMovement.ClearSelection();
        }
        _isWaitingForEndingAnimation = false;
        _followingTransform = null;
        _lastFollowingTransform = null;
        _lastFollowingPosition = Vector3.zero;
        _navmeshPoint = point;
        // The Obstacle is switched off before the agent is switched back on.
        if (!Agent.enabled)
        {
            Obstacle.SetActive(false);
            Agent.enabled = true;
        }
        try
        {
            // If SetDestination throws, the unit is warped straight to the point instead.
            Agent.SetDestination(point);
        }
        catch
        {
            Agent.Warp(point);
        }
    }

    /// <summary>
    /// Makes targetTransform the followed target and starts walking when needed; CheckForMoving
    /// later turns this into an attack or a stop. isEnemy skips the ally check below, and
    /// fromNearClick ignores a repeat of the current target, so AttackNearUnit does not reset an
    /// ongoing attack.
    /// </summary>
    public void Move(Transform targetTransform, bool isEnemy = false, bool fromNearClick = false)
    {
        if (IsDie || !targetTransform)
        {
            return;
        }

        Vector3 targetVector = targetTransform.position;
        // While attacks are paused, the target's pivot position is used as it is.
        if (!IsAttackPaused)
        {
            CapsuleCollider capsuleCollider = targetTransform.GetComponent<CapsuleCollider>();
            if (!capsuleCollider)
            {
                // A target without its own capsule is replaced by its FogCoverable's
                // RaycastCollider, both as the followed transform and for measuring distance.
                FogCoverable fogCoverable = targetTransform.GetComponent<FogCoverable>();
                if (fogCoverable)
                {
                    targetTransform = fogCoverable.RaycastCollider.transform;
                    capsuleCollider = fogCoverable.RaycastCollider;
                }
            }

            if (fromNearClick && _followingTransform == targetTransform)
            {
                return;
            }

            if (capsuleCollider)
            {
                targetVector = capsuleCollider.ClosestPointOnBounds(transform.position);
            }
        }

        float sqrDist = Calc.GetSqrDistLinear(transform.position, targetVector);
        // A remembered ally forces walking. Otherwise an allied unit 3 or more units away, or any
        // allied tower, also forces it, so the unit walks up to friends instead of stopping at
        // attack range.
        bool isMoving = _lastFollowingTransform != null;
        if (!isMoving && !isEnemy)
        {
            Controller followingControllerScript = targetTransform.GetComponentInParent<Controller>();
            PlayerCharacteristics followingPlayerCharacteristicsScript = null;
            Tower followingTowerScript = null;
            if (followingControllerScript)
            {
                followingPlayerCharacteristicsScript = followingControllerScript.GetComponent<PlayerCharacteristics>();
            }
            else if (targetTransform.name == "TowerShower")
            {
                followingTowerScript = targetTransform.parent.GetComponentInChildren<Tower>();
            }

            if ((sqrDist >= _distanceToMinWalk && followingPlayerCharacteristicsScript && followingPlayerCharacteristicsScript.IsSentinel == Characteristics.IsSentinel) ||
                (followingTowerScript && followingTowerScript.IsSentinel == Characteristics.IsSentinel))
            {
                isMoving = true;
            }
        }

        float attackRange = (Characteristics.Model.AttackRange / 18);
        // A destination is set only when the target is out of attack range and no attack is
        // running, or when attacks are paused or walking is forced; a target already in range is
        // left to CheckForMoving. For example, with AttackRange 180 and a target 8 units away, 64
        // < 100, so no destination is set.
        if ((sqrDist >= attackRange * attackRange && !IsAttack) || (IsAttackPaused || isMoving))
        {
            IsMoving = true;
            if (!Agent.enabled)
            {
                Obstacle.SetActive(false);
                Agent.enabled = true;
            }
            Agent.SetDestination(targetVector);
        }

        Animator.PlayerAnimator.speed = 1;
        AnimatorSpeed = (float)Characteristics.Model.SpeedOfMove / 260f;
        IsAttack = false;
        _isWaitingForEndingAnimation = false;

        _followingTransform = targetTransform;

        // A new target forgets the remembered ally, while re-following that same ally keeps it
        // remembered.
        if (_lastFollowingTransform != _followingTransform)
        {
            _lastFollowingTransform = null;
            _lastFollowingPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Undoes every debuff back to front, so indices stay valid and slowed stats are restored. It
    /// then stops the agent without letting it move the transform, marks the death time through
    /// IsDie and, for the owner's hero, counts the death and starts its side's respawn timer.
    /// </summary>
    public void Die()
    {
        for (int i = ListOfDebuffs.Count - 1; i >= 0; i--)
        {
            RemoveDebuff(i);
        }

        if (!Characteristics.IsCreep && PlayerAudio)
        {
            PlayerAudio.PlaySound("Death");
        }

        Animator.PlayerAnimator.speed = 1;
        AnimatorSpeed = 1f;
        IsDie = true;
        Agent.updateRotation = false;
        Agent.updatePosition = false;
        Obstacle.SetActive(false);
        Agent.enabled = false;

        if (PhotonViewObject.isMine && !GetComponent<PlayerCharacteristics>().IsCreep)
        {
            GetComponent<PlayerCharacteristics>().IncreaseValue("death");
            // The spawn point is found by the tag of the unit's own side.
            _startPoint = Characteristics.IsSentinel ? GameObject.FindGameObjectWithTag("SpawnSent") : GameObject.FindGameObjectWithTag("SpawnDire");
            _startPoint.GetComponent<ReSpawn>().TimeToRespawn = GlobalTime.GetTimeInSecs();
        }
    }

    /// <summary>
    /// Turns BaseAttackSpeed, Agility and UppedSpeedOfAttack into seconds per attack and an
    /// animator speed that fits the current clip into that time. For example, BaseAttackSpeed 1,
    /// Agility 20 and UppedSpeedOfAttack 5 give 1.25, so 0.8 s per attack; a 1.6 s clip then gets
    /// AnimatorSpeed 2 and ends in 0.8 s.
    /// </summary>
    public void CalculateAttackSpeed()
    {
        _attackDotaSpeed = 1 / Characteristics.Model.BaseAttackSpeed;
        float animatorHitTime = (100.0f + Convert.ToSingle(Characteristics.Model.Agility) + Characteristics.UppedSpeedOfAttack) * 0.01f / _attackDotaSpeed;
        float characterAnimation = 1 / animatorHitTime;

        // First throws when RuntimeAnimator has no clip named "Attack" plus the index, for example
        // Attack3 for index 3.
        float clipDuration = RuntimeAnimator.animationClips.First((x) => { return x.name == "Attack" + AttackIndex.ToString(); }).length;
        float temp = characterAnimation / clipDuration;

        AnimatorSpeed = 1 / temp;
        _attackDotaSpeed = characterAnimation;
    }

    /// <summary>
    /// Reverses the debuff's effect on the stats and removes the entry. A slow of v percent is
    /// undone by scaling by 100/(100 - v): 300 slowed by 20% is 240, and 240 * 100 / 80 gives 300
    /// again. "slowAttackCoolDown" is reversed using the whole part of its stored value.
    /// </summary>
    public void RemoveDebuff(int debuffPosition)
    {
        if (debuffPosition > ListOfDebuffs.Count)
        {
            return;
        }
        KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>> debuff = ListOfDebuffs[debuffPosition];
        switch (debuff.Key.Value)
        {
            case "slow":
                Characteristics.Model.SpeedOfMove = Characteristics.Model.SpeedOfMove * 100d / (100 - debuff.Value.Key);
                break;
            case "slowAttack":
                Characteristics.Model.BaseAttackSpeed = Characteristics.Model.BaseAttackSpeed * 100 / (100 - Convert.ToSingle(debuff.Value.Key));
                break;
            case "slowAttackCoolDown":
                Characteristics.Model.SpeedOfMove = Characteristics.Model.SpeedOfMove * 100d / (100 - Convert.ToSingle(Math.Truncate(debuff.Value.Key)));
                Characteristics.Model.BaseAttackSpeed = Characteristics.Model.BaseAttackSpeed * 100 / (100 - Convert.ToSingle(Math.Truncate(debuff.Value.Key)));
                break;
            case "stun":
                // Another stun still listed keeps the unit stunned until it ends too.
                if (ListOfDebuffs.Count(x => x.Key.Value == "stun") == 1)
                {
                    IsStun = false;
                    IsStunned = false;
                    IsFxStun = false;
                }
                break;
        }
        ListOfDebuffs.Remove(debuff);
    }

    #region Debuffs
    /// <summary>
    /// Runs each step on the owner. An entry not yet used applies its effect once and is rewritten
    /// with the used flag set. Used stun and cooldown-slow entries are removed when their time runs
    /// out, while slow and slowAttack entries stay until RemoveDebuff runs, as Die does for all of
    /// them.
    /// </summary>
    public void UpdateDebuffs()
    {
        for (int debuffPosition = 0; debuffPosition < ListOfDebuffs.Count; debuffPosition++)
        {
            var debuff = ListOfDebuffs[debuffPosition];
            switch (debuff.Key.Value)
            {
                case "slow":
                    if (!(bool)DebuffSplitter(debuff, DebuffParts.BooIsUsedAlready))
                    {
                        KeyValuePair<int, string> tempKey = debuff.Key;
                        // Cuts v percent of the current value; for example, SpeedOfMove 300 with v
                        // 20 becomes 240.
                        Characteristics.Model.SpeedOfMove -= Characteristics.Model.SpeedOfMove * ((double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff) / 100d);
                        ListOfDebuffs[debuffPosition] = new KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>(tempKey, new KeyValuePair<double, bool>((double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff), true));
                    }
                    break;
                case "slowAttack":
                    if (!(bool)DebuffSplitter(debuff, DebuffParts.BooIsUsedAlready))
                    {
                        KeyValuePair<int, string> tempKey = debuff.Key;
                        Characteristics.Model.BaseAttackSpeed -= Characteristics.Model.BaseAttackSpeed * (Convert.ToSingle(DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff)) / 100f);
                        ListOfDebuffs[debuffPosition] = new KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>(tempKey, new KeyValuePair<double, bool>((double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff), true));
                    }
                    break;
                case "slowAttackCoolDown":
                    // The value packs a slow percent in its whole part and, in its fraction times
                    // 100, both the extra cooldown time and the debuff's length in seconds: 30.05
                    // gives 30 and about 5.
                    double toIntValue = Math.Truncate((double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff));
                    double restToIntValue = (double)(DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff)) - toIntValue;
                    restToIntValue *= 100;
                    if (!(bool)DebuffSplitter(debuff, DebuffParts.BooIsUsedAlready))
                    {
                        KeyValuePair<int, string> tempKey = debuff.Key;
                        // For a player hero, every skill still cooling down gets the extra time,
                        // and the slow percent is multiplied by how many skills were cooling: 30
                        // with two cooling gives 60, and with none it gives 0.
                        if (!Characteristics.IsBot && !Characteristics.IsCreep)
                        {
                            List<float> cooldowns = SkillPicker.SkillPickerScript.GetCoolDowns();
                            int counterOfCoolDowns = 0;
                            for (int index = 0; index < cooldowns.Count; index++)
                            {
                                if (cooldowns[index] > 0)
                                {
                                    SkillPicker.SkillPickerScript.CoolDownForSkill(index, cooldowns[index] + Convert.ToSingle(restToIntValue));
                                    counterOfCoolDowns++;
                                }
                            }
                            toIntValue = counterOfCoolDowns * toIntValue;
                        }

                        Characteristics.Model.SpeedOfMove -= Characteristics.Model.SpeedOfMove * (Convert.ToSingle(toIntValue) / 100d);
                        Characteristics.Model.BaseAttackSpeed -= Characteristics.Model.BaseAttackSpeed * (Convert.ToSingle(toIntValue) / 100f);
                        toIntValue += restToIntValue / 100;
                        // This single field serves all entries of this type, so applying a newer
                        // one restarts the timer that the older ones are measured from.
                        _lastTimeSlowedAttack = Time.time;
                        // The stored value becomes the slow actually applied plus the same
                        // fraction, for example 30.05. RemoveDebuff undoes the slow using the
                        // whole part of this stored value.
                        ListOfDebuffs[debuffPosition] = new KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>(tempKey, new KeyValuePair<double, bool>((double)toIntValue, true));
                    }
                    else if (Time.time > _lastTimeSlowedAttack + restToIntValue)
                    {
                        RemoveDebuff(debuffPosition);
                    }
                    break;
                case "stun":
                    // On first sight, all three stun flags go on and the entry's value is replaced
                    // by its end time.
                    if (!(bool)DebuffSplitter(debuff, DebuffParts.BooIsUsedAlready))
                    {
                        KeyValuePair<int, string> tempKey = debuff.Key;
                        IsStun = true;
                        IsStunned = true;
                        IsFxStun = true;
                        _lastTimeStun = Time.time;
                        // Each stun keeps its own end time in place of its length, so a later stun
                        // does not move the end of an earlier one.
                        ListOfDebuffs[debuffPosition] = new KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>(tempKey, new KeyValuePair<double, bool>(_lastTimeStun + (double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff), true));
                    }
                    else if (Time.time > (double)DebuffSplitter(debuff, DebuffParts.DblValueOfDebuff))
                    {
                        RemoveDebuff(debuffPosition);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Returns one part of an entry boxed as object; callers cast it back to its real type, and an
    /// unknown part gives null.
    /// </summary>
    private object DebuffSplitter(KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>> debuff, DebuffParts parts)
    {
        switch (parts)
        {
            case DebuffParts.IntPhotonOwnerId:
                return debuff.Key.Key;
            case DebuffParts.StrTypeOfDebuff:
                return debuff.Key.Value;
            case DebuffParts.DblValueOfDebuff:
                return debuff.Value.Key;
            case DebuffParts.BooIsUsedAlready:
                return debuff.Value.Value;
        }
        return null;
    }

    /// <summary>
    /// Names the four parts of a ListOfDebuffs entry in the order they sit in the nested pairs.
    /// </summary>
    private enum DebuffParts
    {
        IntPhotonOwnerId = 0,
        StrTypeOfDebuff = 1,
        DblValueOfDebuff = 2,
        BooIsUsedAlready = 3
    }
    #endregion

    public void Unselect()
    {
        SelectAlly.SetActive(false);
        SelectEnemy.SetActive(false);
    }

    /// <summary>
    /// Shows one ring without hiding the other; only Unselect hides them.
    /// </summary>
    public void Select(bool isEnemy)
    {
        if (isEnemy)
        {
            SelectEnemy.SetActive(true);
        }
        else
        {
            SelectAlly.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the selection, then walks the list from Calc.FindClosestTargetAndOrder over the field
    /// of view's TargetList in order. It targets the first enemy that is a standing tower or a
    /// living unit, selects its ring and follows it as an enemy with fromNearClick set. It needs
    /// _fieldOfView, which OnEnable sets only for the owner's hero; with no match, nothing is
    /// targeted.
    /// </summary>
    public void AttackNearUnit()
    {
        _playerMovement.ClearSelection();
        List<Transform> targets = Calc.FindClosestTargetAndOrder(transform.position, _fieldOfView.TargetList);
        foreach (var target in targets)
        {
            if (target.name == "TowerShower")
            {
                // A tower counts only when it belongs to the other side and is not destroyed.
                Tower targetTower = target.parent.GetComponentInChildren<Tower>();
                if (targetTower.IsSentinel != Characteristics.IsSentinel && !targetTower.IsDestroy)
                {
                    targetTower.Select(true);
                    _playerMovement.SetSelection(false, null, targetTower);
                    Move(target, true, true);
                    break;
                }
            }
            else
            {
                PlayerCharacteristics targetCharacteristics = target.GetComponentInParent<PlayerCharacteristics>();
                Controller controller = target.GetComponentInParent<Controller>();
                if (targetCharacteristics != null && targetCharacteristics.IsSentinel != Characteristics.IsSentinel && !controller.IsDie)
                {
                    controller.Select(true);
                    _playerMovement.SetSelection(true, controller, null);
                    Move(target, true, true);
                    break;
                }
            }
        }
    }
}
