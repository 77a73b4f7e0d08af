/*
 * Runs a computer-controlled hero whose decisions are made on the Photon master client: it
 * retreats to heal, backs away from tower zones and damaging heroes, picks and chases targets,
 * casts three skills and spends skill points as it levels. OnEnable caches components and, for the
 * owning view, resets levels; InitTargets resolves scene objects by name according to the hero's
 * team. FixedUpdate then calls CheckForAttack and CheckLevel on each physics step, and only on the
 * master client. Targets, skill timestamps, the healing and back-off flags, and the last seen
 * health and distances carry over from one step to the next. InitSkill must run first, because
 * CheckForAttack calls the skill lists by index.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class AIUrsa : MonoBehaviour
{
    public float AttackRange = 10f;
    /// <summary>
    /// Holds the CanUse checks for indices 0 (earth shock) and 1 (overpower). Enrage has a starter
    /// at index 2 but no check here, so only its level and its own pause gate it.
    /// </summary>
    public List<System.Func<bool>> CanUseSkill;
    /// <summary>
    /// Index order matches InitSkill: 0 earth shock, 1 overpower, 2 enrage. Each is called with
    /// false.
    /// </summary>
    public List<Action<bool>> SkillStarters;
    public GameObject AttackRangeObject;
    public LayerMask ObstacleMask;
    public LayerMask KillMask;
    private Transform _spawnFollowing;
    public GameObject AttackingPlayer;
    public Controller TargetController;
    /// <summary>
    /// Time of the last enemy search, used to space out searches in CheckForAttack.
    /// </summary>
    private float _lastCheckForDetecting;
    private Vector3 _positionOfFinishing1;
    private Vector3 _positionOfFinishing2;
    private Controller _controller;
    private PlayerCharacteristics _characteristics;
    private GeneralPlayerSettings _generalPlayerSettings;
    private PhotonView _photonViewObject;
    private bool _movingCloseToEnemy;
    private FieldOfView _fieldOfView;
    /// <summary>
    /// These negative starting times make each cooldown test (pause + 5, 10 or 50) equal 0, so
    /// every skill is available as soon as Time.time is above zero.
    /// </summary>
    private float _earthShockPause = -5;
    private float _overpowerPause = -10;
    private float _enragePause = -50;
    private GameObject _aiDetectPlayers;
    private GameObject _aiSafeZone;
    private GameObject _aiDetectTowerPlayers;
    private bool _isHealing;
    private Vector3 _positionOfHealing;
    /// <summary>
    /// The team this hero had at its last InitTargets call. FixedUpdate compares it to the current
    /// team to detect a switch.
    /// </summary>
    private bool _initSentinel;
    /// <summary>
    /// Set only when this component turned the agent off because the client was not master, so the
    /// agent is turned back on only in that case.
    /// </summary>
    private bool _masterClientOff;
    private bool _isFirstInited;
    private bool _moveBackMode;
    private float _timeToBack;
    /// <summary>
    /// Own health as of the previous step. A lower current value means the hero was just hit.
    /// </summary>
    private double _lastHitHealth;
    /// <summary>
    /// Distance to the current target when it was acquired, or the largest distance seen since
    /// then. The change-priority test measures against it.
    /// </summary>
    private float _lastEnemyDistance;
    private PlayerCharacteristics _lastHitCharacteristics;
    /// <summary>
    /// Tower-zone distance from the previous step, used to tell whether the hero is moving toward
    /// the opposing tower zone.
    /// </summary>
    private float _lastTriggerTowerDistance;
    /// <summary>
    /// Starts at 0, so the first CheckLevel at Level 1 runs case 1.
    /// </summary>
    private int _lastLevel;
    /// <summary>
    /// Own health at the last step that had a target. Enrage uses it to detect a burst of damage.
    /// </summary>
    private double _lastHealth;

    void OnEnable()
    {
        // Caching happens only on the first enable that completes. Non-owner views return early
        // before the flag is set, so they cache again on every enable.
        if (!_isFirstInited)
        {
            _characteristics = GetComponent<PlayerCharacteristics>();
            _generalPlayerSettings = GetComponentInChildren<GeneralPlayerSettings>();
            _fieldOfView = _characteristics.Vision.GetComponent<FieldOfView>();

            _controller = GetComponent<Controller>();
            _photonViewObject = GetComponentInParent<PhotonView>();

            // Uses the hero's characteristics together with the literal value 3.
            _generalPlayerSettings.SetHeroCharacteristics(_characteristics, 3);
            InitSkill();
            // Only the owning view resets progression. A level of -1 means the skill is not
            // learned, since every cast below requires a level above -1.
            if (_photonViewObject.isMine)
            {
                _characteristics.Model.Level = 1;
                _characteristics.Model.Skill01Level = -1;
                _characteristics.Model.Skill02Level = -1;
                _characteristics.Model.Skill03Level = -1;
                _characteristics.Model.UltimateLevel = -1;
                _characteristics.Model.HealthRegenBonuses = 0;
            }
        }
        if (!AttackRangeObject.activeSelf)
        {
            AttackRangeObject.SetActive(true);
        }

        // Non-owner copies only reset their parent's local position and do none of the AI setup.
        if (!_photonViewObject.isMine)
        {
            transform.parent.localPosition = Vector3.zero;
            return;
        }

        // With KeepTargets on, enemy searches read FieldOfView.TargetList and skip the obstacle
        // raycast. With it off, they fall back to OverlapSphere and a line-of-sight check.
        _fieldOfView.KeepTargets = true;

        _initSentinel = _characteristics.IsSentinel;

        InitTargets();

        _isFirstInited = true;
    }

    private void InitTargets()
    {
        if (_characteristics.IsSentinel)
        {
            // Finishing1 and the healing pad belong to the hero's own team and Finishing2 to the
            // other team. The tower detection zone is the opposing team's.
            _positionOfFinishing1 = GameObject.Find("FinishPointSent").transform.position;
            _positionOfFinishing2 = GameObject.Find("FinishPointDire").transform.position;
            _positionOfHealing = GameObject.Find("HealerSent").transform.Find("Ground_pulse").position;
        }
        else
        {
            _positionOfFinishing1 = GameObject.Find("FinishPointDire").transform.position;
            _positionOfFinishing2 = GameObject.Find("FinishPointSent").transform.position;
            _positionOfHealing = GameObject.Find("HealerDire").transform.Find("Ground_pulse").position;
        }

        // Only the master client issues the opening move toward Finishing1.
        if (PhotonNetwork.isMasterClient)
        {
            _controller.Move(_positionOfFinishing1);
        }

        if (_characteristics.IsSentinel)
        {
            _aiDetectPlayers = GameObject.Find("AI_DETECT_PLAYERS_SENT");
            _aiSafeZone = GameObject.Find("AI_SAFE_ZONE_SENT");
            _aiDetectTowerPlayers = GameObject.Find("AI_DETECT_PLAYERS_TOWER_DIRE");
        }
        else
        {
            _aiDetectPlayers = GameObject.Find("AI_DETECT_PLAYERS_DIRE");
            _aiSafeZone = GameObject.Find("AI_SAFE_ZONE_DIRE");
            _aiDetectTowerPlayers = GameObject.Find("AI_DETECT_PLAYERS_TOWER_SENT");
        }
    }

    void FixedUpdate()
    {
        // A team switch during play re-resolves every team-dependent scene object.
        if (_initSentinel != _characteristics.IsSentinel)
        {
            InitTargets();
            _initSentinel = _characteristics.IsSentinel;
        }
        // When the hero's team differs from the local player's picked team, KeepTargets is
        // switched off. Nothing in this class switches it back on.
        if (_characteristics.IsSentinel != (Picker.TeamIndex == 0))
        {
            _fieldOfView.KeepTargets = false;
        }

        // Only the master client runs the AI. Other clients turn the agent off every step.
        if (!PhotonNetwork.isMasterClient)
        {
            _controller.Agent.enabled = false;
            _masterClientOff = true;
            return;
        }
        else
        {
            if (!_controller.Agent.enabled && _masterClientOff)
            {
                _controller.Agent.enabled = true;
                _masterClientOff = false;
            }
            // A stunned hero drops its target and makes no attack decisions, but level-ups are
            // still applied below.
            if (_controller.IsStunned)
            {
                if (AttackingPlayer)
                {
                    AttackingPlayer = null;
                }
            }
            else
            {
                CheckForAttack();
            }
            CheckLevel();
        }
    }

    /// <summary>
    /// Applies one skill point for each level gained, following a fixed order. Level 15 and
    /// levels above 16 give nothing. If the level jumps by more than one between frames, each
    /// level passed still gives its point.
    /// </summary>
    private void CheckLevel()
    {
        // Example: if Level goes from 3 to 5 between steps, the loop runs cases 4 and 5, giving
        // Skill03 and Skill02 one point each. Over levels 1 to 16, Skill01, Skill02 and Skill03
        // get four points each and the ultimate gets three, so starting from -1 they end at 3, 3,
        // 3 and 2.
        while (_characteristics.Model.Level > _lastLevel)
        {
            _lastLevel++;
            switch (_lastLevel)
            {
                case 1:
                    {
                        _characteristics.Model.Skill03Level += 1;
                        break;
                    }
                case 2:
                    {
                        _characteristics.Model.Skill02Level += 1;
                        break;
                    }
                case 3:
                    {
                        _characteristics.Model.Skill01Level += 1;
                        break;
                    }
                case 4:
                    {
                        _characteristics.Model.Skill03Level += 1;
                        break;
                    }
                case 5:
                    {
                        _characteristics.Model.Skill02Level += 1;
                        break;
                    }
                case 6:
                    {
                        _characteristics.Model.UltimateLevel += 1;
                        break;
                    }
                case 7:
                    {
                        _characteristics.Model.Skill02Level += 1;
                        break;
                    }
                case 8:
                    {
                        _characteristics.Model.Skill03Level += 1;
                        break;
                    }
                case 9:
                    {
                        _characteristics.Model.Skill01Level += 1;
                        break;
                    }
                case 10:
                    {
                        _characteristics.Model.Skill02Level += 1;
                        break;
                    }
                case 11:
                    {
                        _characteristics.Model.Skill03Level += 1;
                        break;
                    }
                case 12:
                    {
                        _characteristics.Model.UltimateLevel += 1;
                        break;
                    }
                case 13:
                    {
                        _characteristics.Model.Skill01Level += 1;
                        break;
                    }
                case 14:
                    {
                        _characteristics.Model.Skill01Level += 1;
                        break;
                    }
                case 16:
                    {
                        _characteristics.Model.UltimateLevel += 1;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// The list order defines the indices CheckForAttack relies on. Each skill component is looked
    /// up among the children.
    /// </summary>
    private void InitSkill()
    {
        var earthShock = GetComponentInChildren<EarthShock>();
        var overpower = GetComponentInChildren<Overpower>();
        var enrage = GetComponentInChildren<Enrage>();
        SkillStarters = new List<Action<bool>>()
        {
            earthShock.StartEarthShock,
            overpower.StartOverpower,
            enrage.StartEnrage
        };
        CanUseSkill = new List<Func<bool>>()
        {
            earthShock.CanUse,
            overpower.CanUse
        };
    }

    private void CheckForAttack()
    {
        // Re-resolves the scene objects if the safe zone reference has become null.
        if (_aiSafeZone == null)
        {
            InitTargets();
        }

        // Healing starts at or below 0.4/Level of max health, or at or below 20%. At level 1 that
        // means 40%, at level 2 it means 20%, and above level 2 the 20% rule is the higher
        // threshold. Once started, healing continues until health reaches 95%.
        if (_characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * (0.4f / _characteristics.Model.Level) 
            || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * 0.2)
        {
            _isHealing = true;
        }
        else
        {
            if (_isHealing)
            {
                if (_characteristics.Model.HealthCurrent >= _characteristics.Model.HealthMax * 0.95f)
                {
                    _isHealing = false;
                }
            }
        }

        if (_isHealing)
        {
            // Keeps ordering a move to the healing pad until the GetSqrDistLinear measure is 5 or
            // less. The return skips all targeting and skill use while healing.
            if (Calc.GetSqrDistLinear(_controller.transform.position, _positionOfHealing) > 5f)
            {
                _controller.Move(_positionOfHealing);
            }
            return;
        }

        var distanceForSafeZone = Calc.GetSqrDistLinear(transform.position, _aiSafeZone.transform.position);
        var distanceForTowerZone = Calc.GetSqrDistLinear(transform.position, _aiDetectTowerPlayers.transform.position);
        
        // The retreat check runs only while the hero is getting closer to the opposing tower zone
        // and is under 80 from it. Example: a stored 90 and a current 70 qualify. The stored value
        // is then lowered to 70, so a continued approach is checked again on the next step.
        if (_lastTriggerTowerDistance > 0 && distanceForTowerZone < _lastTriggerTowerDistance && distanceForTowerZone < 80)
        {
            if (!_aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * 0.4)
            {
                AttackingPlayer = null;
                _movingCloseToEnemy = false;
                _controller.Move(_aiSafeZone.transform.position);
            }
            _lastTriggerTowerDistance = distanceForTowerZone;
        }
        // When moving away, the stored distance is raised, which sets the new baseline for
        // detecting the next approach.
        if (distanceForTowerZone > _lastTriggerTowerDistance)
        {
            _lastTriggerTowerDistance = distanceForTowerZone;
        }

        var changePriorityEnemy = false;
        if (AttackingPlayer != null)
        {
            var distanceToEnemy = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
            // A change of priority is flagged when the target has come at least 10 closer than the
            // stored distance. Example: stored 50 and now 38 gives a delta of 12.
            if (distanceToEnemy < _lastEnemyDistance)
            {
                var deltaEnemyDistance = _lastEnemyDistance - distanceToEnemy;
                if (deltaEnemyDistance >= 10)
                {
                    changePriorityEnemy = true;
                }
            }
            else
            {
                _lastEnemyDistance = distanceToEnemy;
            }
        }
        // If priority changes and the last hitter is not the one recorded at acquisition, the
        // target is dropped, so the hit-response block below can retarget onto the hitter.
        if (changePriorityEnemy && _controller.LastEnemyHitCharacteristics != _lastHitCharacteristics)
        {
            AttackingPlayer = null;
            changePriorityEnemy = false;
        }
        if (!changePriorityEnemy && _controller.LastEnemyHitCharacteristics)
        {
            // Responds only to damage from non-creeps that lowered health since the previous step.
            if (!_controller.LastEnemyHitCharacteristics.IsCreep && _characteristics.Model.HealthCurrent < _lastHitHealth)
            {
                // Fights back when above half health, or when at or below half and the hitter has
                // less current health than this hero. Otherwise it may back off.
                if (_characteristics.Model.HealthCurrent > _characteristics.Model.HealthMax / 2 || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax / 2 && _controller.LastEnemyHitCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent)
                {
                    _moveBackMode = false;
                    var playerMovement = _controller.LastEnemyHitCharacteristics.GetComponent<PlayerMovement>();
                    var detectRaycasts = playerMovement.NPCScript.transform.Find("DetectRaycasts");
                    // Returns early when already locked on the hitter, which skips the skill
                    // checks for this step.
                    if (AttackingPlayer == detectRaycasts.gameObject)
                    {
                        return;
                    }
                    AttackingPlayer = detectRaycasts.gameObject;
                    TargetController = _controller.LastEnemyHitCharacteristics.GetComponent<Controller>();
                    _movingCloseToEnemy = true;
                }
                else
                {
                    // Back-off is considered only when farther than 30 from the safe zone.
                    // _timeToBack is refreshed on every such hit, so back-off starts only when the
                    // hitter is within 60 and more than 3 seconds have passed since the previous
                    // such hit.
                    if (distanceForSafeZone > 30f)
                    {
                        var distanceToEnemy = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
                        if (distanceToEnemy < 60f)
                        {
                            if (Time.time > _timeToBack + 3f)
                            {
                                _moveBackMode = true;
                            }
                        }
                        _timeToBack = Time.time;
                        _lastHitHealth = _characteristics.Model.HealthCurrent;
                    }
                }
            }
        }
        // Records health for the next step's damage comparison.
        if (!_characteristics.Model.HealthCurrent.Equals(_lastHitHealth))
        {
            _lastHitHealth = _characteristics.Model.HealthCurrent;
        }

        // Keeps heading to the safe zone until the hitter is over 80 away and 3 seconds have
        // passed, or until 7 seconds have passed. Returning skips targeting during back-off.
        if (_moveBackMode && _controller.LastEnemyHitCharacteristics != null)
        {
            _controller.Move(_aiSafeZone.transform.position);

            var distanceToEnemy = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
            if (distanceToEnemy > 80 && Time.time > _timeToBack + 3f || Time.time > _timeToBack + 7f)
            {
                _moveBackMode = false;
            }
            return;
        }
        else
        {
            // When both detection zones are unsafe and the hero is over 40 from the safe zone, it
            // drops its target and retreats.
            if (_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe == false && distanceForSafeZone > 40 && _aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe == false)
            {
                AttackingPlayer = null;
                _controller.Move(_aiSafeZone.transform.position);
                return;
            }

            // Search cadence: with no target, searches run every step when KeepTargets is on and
            // every 0.2 s when it is off. With a target, they run only when priority changes, at
            // most every 0.5 s.
            if (Time.time > _lastCheckForDetecting + (_fieldOfView.KeepTargets ? 0f : 0.2f) && AttackingPlayer == null 
                || Time.time > _lastCheckForDetecting + 0.5f && AttackingPlayer != null && changePriorityEnemy)
            {
                List<Transform> targets = new List<Transform>();
                var hitColliders = new Collider[0];
                if (_fieldOfView.KeepTargets)
                {
                    targets = _fieldOfView.TargetList;
                }
                else
                {
                    hitColliders = Physics.OverlapSphere(transform.position, AttackRange, KillMask);
                }
                GameObject rayHitEnemy = null;
                var enemies = new List<Transform>();
                for (int i = 0; i < (_fieldOfView.KeepTargets ? targets.Count : hitColliders.Length); i++)
                {
                    var hitTransform = _fieldOfView.KeepTargets ? targets[i] : hitColliders[i].transform;
                    if (!hitTransform)
                        continue;
                    var addToEnemy = false;
                    // Objects named TowerShower stand for towers. They count as enemies when the
                    // Tower found under their parent is on the other team and not destroyed.
                    if (hitTransform.name == "TowerShower")
                    {
                        var tower = hitTransform.parent.GetComponentInChildren<Tower>();
                        if (tower.IsSentinel != _characteristics.IsSentinel && !tower.IsDestroy)
                        {
                            addToEnemy = true;
                        }
                    }
                    else
                    {
                        var hitHCharacteristics = hitTransform.GetComponentInParent<PlayerCharacteristics>();
                        var hitController = hitTransform.GetComponentInParent<Controller>();
                        // Other candidates must have PlayerCharacteristics above them, be on the
                        // other team, and not be dead.
                        if (hitHCharacteristics != null && hitHCharacteristics.IsSentinel != _characteristics.IsSentinel && !hitController.IsDie)
                        {
                            addToEnemy = true;
                        }
                    }
                    if (addToEnemy)
                    {
                        enemies.Add(hitTransform);
                    }
                }
                if (enemies.Any())
                {
                    // Candidates are tried in the order that FindClosestTargetAndOrder returns. In
                    // OverlapSphere mode, the first one with no ObstacleMask hit on a ray cast
                    // from 2 units above this hero is taken.
                    var orderedPlayers = Calc.FindClosestTargetAndOrder(transform.position, enemies);
                    foreach (var enemy in orderedPlayers)
                    {
                        if (!_fieldOfView.KeepTargets)
                        {
                            Vector3 dirToEnemy = (enemy.transform.position - transform.position).normalized;
                            if (!Physics.Raycast(transform.position + Vector3.up * 2, dirToEnemy, Calc.GetDistance(transform.position, enemy.transform.position), ObstacleMask))
                            {
                                rayHitEnemy = enemy.gameObject;
                                break;
                            }
                        }
                        else
                        {
                            rayHitEnemy = enemy.gameObject;
                            break;
                        }
                    }
                }
                if (rayHitEnemy != null)
                {
                    AttackingPlayer = rayHitEnemy;
                    TargetController = rayHitEnemy.GetComponentInParent<Controller>();
                    // Saves the current last hitter and the distance baseline that the
                    // change-priority logic compares against.
                    _lastHitCharacteristics = _controller.LastEnemyHitCharacteristics;
                    _lastEnemyDistance = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
                    _movingCloseToEnemy = true;
                }
                else
                {
                    // When no enemy is found and either zone is safe, the hero advances toward the
                    // other team's finish point.
                    if (_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe || _aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe)
                    {
                        _controller.Move(_positionOfFinishing2);
                    }
                }
                _lastCheckForDetecting = Time.time;
            }
        }

        if (AttackingPlayer != null)
        {
            // Drops the target when its controller reports death, or when it is a tower with no
            // controller that has been destroyed.
            if (TargetController != null && TargetController.IsDie || TargetController == null && AttackingPlayer.name == "TowerShower" 
                && AttackingPlayer.transform.parent.GetComponentInChildren<Tower>().IsDestroy)
            {
                AttackingPlayer = null;
                TargetController = null;
                return;
            }

            Vector3 dirToEnemy = (AttackingPlayer.transform.position - transform.position).normalized;
            // Uses GetDistance rather than GetSqrDistLinear here, and this value is compared
            // against AttackRange. Thresholds in this block follow that measure.
            var distanceToEnemy = Calc.GetDistance(transform.position, AttackingPlayer.transform.position);
            // With the default AttackRange of 10, a target more than 11 away is dropped.
            if (distanceToEnemy > AttackRange + 1f)
            {
                AttackingPlayer = null;
                return;
            }

            // Skills and the chase below run only for targets that have PlayerCharacteristics
            // above them.
            var enemyCharacteristics = AttackingPlayer.GetComponentInParent<PlayerCharacteristics>();
            if (enemyCharacteristics == null)
            {
                AttackingPlayer = null;
                return;
            }

            // Earth shock triggers when, at least 10 s after the last cast, a 50% roll succeeds.
            // Otherwise it triggers when a hero or bot target is low: with Skill01Level 1 the
            // limit is 40 + 2 * 50 = 140 health. Otherwise it triggers when a hero or bot target
            // is within 6 and weaker than this hero. The cast itself also needs range under 12, 5
            // s since the last cast, the skill learned and CanUse.
            var condition = Time.time > _earthShockPause + 10f && UnityEngine.Random.Range(0, 100) < 50;
            if (!condition)
            {
                var hp = 40 + (_characteristics.Model.Skill01Level + 1) * 50;
                condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent < hp;
                if (!condition)
                {
                    condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && distanceToEnemy < 6 && enemyCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent;
                }
            }
            if (distanceToEnemy < 12 && Time.time > _earthShockPause + 5f && condition && _characteristics.Model.Skill01Level > -1 && CanUseSkill[0]())
            {
                SkillStarters[0](false);
                _earthShockPause = Time.time;
            }

            // Overpower needs a hero or bot target with less health than this hero, range under
            // 20, 10 s since the last cast, the skill learned and CanUse.
            condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent;
            if (distanceToEnemy < 20 && Time.time > _overpowerPause + 10f && condition && _characteristics.Model.Skill02Level > -1 && CanUseSkill[1]())
            {
                SkillStarters[1](false);
                _overpowerPause = Time.time;
            }

            // Enrage fires with a 50 s pause in three cases: a hero or bot target within 6, a loss
            // of 50 or more health since the previous step with a target, or health under 20%.
            condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && distanceToEnemy < 6;
            if (!condition)
            {
                condition = _lastHealth - _characteristics.Model.HealthCurrent >= 50;
                if (!condition)
                {
                    condition = _characteristics.Model.HealthCurrent < _characteristics.Model.HealthMax * 0.2;
                }
            }
            if (_characteristics.Model.UltimateLevel > -1 && Time.time > _enragePause + 50f && condition)
            {
                SkillStarters[2](false);
                _enragePause = Time.time;
            }
            _lastHealth = _characteristics.Model.HealthCurrent;

            // With a clear line of sight, the chase move is issued only once per acquisition,
            // because _movingCloseToEnemy is cleared afterward. A blocked line of sight drops the
            // target.
            if (!Physics.Raycast(transform.position + Vector3.up * 2, dirToEnemy, distanceToEnemy, ObstacleMask))
            {
                if (_movingCloseToEnemy)
                {
                    _controller.Move(AttackingPlayer.transform, true, false);
                }

                _movingCloseToEnemy = false;
            }
            else
            {
                AttackingPlayer = null;
                TargetController = null;
            }
        }

        // Once there is no target, the Obstacle object is deactivated and the agent is switched
        // back on.
        if (AttackingPlayer == null && !_controller.Agent.enabled)
        {
            if (_controller.Obstacle)
            {
                _controller.Obstacle.SetActive(false);
            }
            _controller.Agent.enabled = true;
        }
    }
}
