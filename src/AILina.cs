/*
 * Drives a bot hero that has three skills and an ultimate. OnEnable looks up sibling components
 * once and builds the skill delegate lists. On the owning client it also resets level and skill
 * levels, and InitTargets then finds the team's scene markers by name. FixedUpdate does the work
 * only on the Photon master client: it re-runs InitTargets when the team flag changes, runs
 * CheckForAttack unless stunned, and then CheckLevel spends new levels on a fixed skill build.
 * CheckForAttack goes through healing, tower and hit-response retreats, target detection and skill
 * casting in that order, and the healing and retreat steps return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class AILina : MonoBehaviour
{
    /// <summary>
    /// Radius of the physics overlap used for detection, and the limit (plus 1) past which a chased
    /// target is dropped.
    /// </summary>
    public float AttackRange = 20f;
    /// <summary>
    /// Goes true at the low-health threshold and back to false only at 95% of HealthMax, so the bot
    /// does not flip between healing and fighting.
    /// </summary>
    private bool _isHealing;
    private Vector3 _positionOfHealing;
    
    /// <summary>
    /// Parallel to SkillStarters and filled by InitSkill: index 0 is DragonSlave, 1 is
    /// LightStrikeArray, 2 is LagunaBlade, and CheckForAttack indexes both lists by these numbers.
    /// </summary>
    public List<Func<bool>> CanUseSkill;
    public List<Action<bool>> SkillStarters;
    public GameObject AttackRangeObject;
    public LayerMask ObstacleMask;
    public LayerMask KillMask;
    /// <summary>
    /// Object being chased. Retaliation sets it to the hitter's DetectRaycasts child, and detection
    /// sets it to the chosen candidate transform's object.
    /// </summary>
    public GameObject AttackingPlayer;
    public Controller TargetController;
    /// <summary>
    /// Time of the last detection scan, used to space scans 0, 0.2 or 0.5 seconds apart.
    /// </summary>
    private float _lastCheckForDetecting;
    private Transform _spawnFollowing;
    /// <summary>
    /// The own team's finish point; _positionOfFinishing2 is the opposing team's, used when nothing
    /// is found and a zone is safe.
    /// </summary>
    private Vector3 _positionOfFinishing1;
    private Vector3 _positionOfFinishing2;
    private Controller _controller;
    private PlayerCharacteristics _characteristics;
    private GeneralPlayerSettings _generalPlayerSettings;
    private PhotonView _photonViewObject;
    private bool _movingCloseToEnemy;
    private FieldOfView _fieldOfView;
    private GameObject _aiDetectPlayers;
    private GameObject _aiSafeZone;
    private GameObject _aiDetectTowerPlayers;
    /// <summary>
    /// Team flag seen at the last InitTargets call; FixedUpdate compares it to detect a team
    /// switch.
    /// </summary>
    private bool _initSentinel;
    /// <summary>
    /// Set only when FixedUpdate disabled the agent for a non-master client, so the agent is
    /// re-enabled only after that path turned it off.
    /// </summary>
    private bool _masterClientOff;
    private bool _isFirstInited;
    private GameObject _players;
    private GameObject _botPlaceS;
    private GameObject _botPlaceD;
    private DragonSlave _dragonSlaveScript;
    private LightStrikeArray _lightStrikeScript;
    private LagunaBlade _lagunaScript;
    private bool _moveBackMode;
    private float _timeToBack;
    /// <summary>
    /// Own health as of the previous tick, used to notice that damage was just taken.
    /// </summary>
    private double _lastHitHealth;
    /// <summary>
    /// Starting pauses let the first casts happen early: with an 8 second cooldown the first skill
    /// is free once Time.time passes 6.4, the second (7 seconds) after 2, and the ultimate (70
    /// seconds) at once.
    /// </summary>
    private float _dragonPause = -1.6f;
    private float _lightPause = -5f;
    private float _bladePause = -90f;
    /// <summary>
    /// Largest distance to AttackingPlayer recorded since it was chosen, from
    /// Calc.GetSqrDistLinear.
    /// </summary>
    private float _lastEnemyDistance;
    /// <summary>
    /// The controller's last hitter at the moment the current target was chosen; a different hitter
    /// later makes the bot drop that target.
    /// </summary>
    private PlayerCharacteristics _lastHitCharacteristics;
    /// <summary>
    /// Tower-zone distance on record. It rises whenever the bot moves away and falls only inside
    /// the 80 range, and 0 marks that no value has been taken yet.
    /// </summary>
    private float _lastTriggerTowerDistance;
    /// <summary>
    /// Highest level already spent by CheckLevel; it starts at 0.
    /// </summary>
    private int _lastLevel;
    private double _lastHealth;
    private float _lastTimeForEnemyCheck;

    /// <summary>
    /// Runs on every enable, but only the first pass does component setup, and only the owning
    /// client goes on to target setup.
    /// </summary>
    private void OnEnable()
    {
        // _isFirstInited is set only at the end of the owning path, so on a non-owning client the
        // lookups and InitSkill repeat on every enable.
        if (!_isFirstInited)
        {
            _characteristics = GetComponent<PlayerCharacteristics>();
            _generalPlayerSettings = GetComponentInChildren<GeneralPlayerSettings>();
            _fieldOfView = _characteristics.Vision.GetComponent<FieldOfView>();
            _controller = GetComponent<Controller>();
            _photonViewObject = GetComponentInParent<PhotonView>();
        
            _generalPlayerSettings.SetHeroCharacteristics(_characteristics, 1);
        
            InitSkill();   

            // Skill levels of -1 mean not learned. With _lastLevel at 0, the first CheckLevel pass
            // turns Level 1 into Skill01Level 0.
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
        
        // A non-owning copy only has its parent snapped to its local origin and gets no targets
        // from this method.
        if (!_photonViewObject.isMine)
        {
            transform.parent.localPosition = Vector3.zero;
            return;
        }
        
        // With KeepTargets on, detection reads the FieldOfView TargetList and skips the obstacle
        // raycast. FixedUpdate turns it off for a team that does not match Picker.TeamIndex 0.
        _fieldOfView.KeepTargets = true;

        _initSentinel = _characteristics.IsSentinel;
        
        InitTargets();
        _isFirstInited = true;
    }

    /// <summary>
    /// Looks up markers by exact name for the current team. GameObject.Find returns null for a
    /// missing name, so the .transform calls here throw when a marker is absent.
    /// </summary>
    private void InitTargets()
    {
        _botPlaceS = GameObject.Find("BotSent");
        _botPlaceD = GameObject.Find("BotDire");
        _players = GameObject.FindGameObjectWithTag("ZeroPointPlayers");
        
        //-- init heroes coords
        if (_characteristics.IsSentinel)
        {
            // Finish point 1 is the own team's and finish point 2 the opposing one's. The healing
            // spot is the own healer's Ground_pulse child.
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

        //-- init start position
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master client issues the opening move, toward the own team's finish point.
            _controller.Move(_positionOfFinishing1);
        }
        
        //-- init detect players variable
        if (_characteristics.IsSentinel)
        {
            // The detect-players and safe zones belong to the own side, while the tower detect
            // zone is taken from the opposite side.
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

    /// <summary>
    /// Runs only on the master client, where the NavMesh agent exists; other clients keep the agent
    /// off.
    /// </summary>
    private void FixedUpdate()
    {
        // A team change at runtime means every marker found so far belongs to the wrong side, so
        // the lookups are redone before anything uses them.
        if (_initSentinel != _characteristics.IsSentinel)
        {
            InitTargets();

            _initSentinel = _characteristics.IsSentinel;
        }
       
        // When IsSentinel disagrees with Picker.TeamIndex being 0, detection falls back to
        // OverlapSphere plus raycasts.
        if (_characteristics.IsSentinel != (Picker.TeamIndex == 0))
        {
            _fieldOfView.KeepTargets = false;
        }

        // Other clients disable the agent and leave the AI to the master client.
        if (!PhotonNetwork.isMasterClient)
        {
            _controller.Agent.enabled = false;
            _masterClientOff = true;
            return;
        }
        
        // The agent is turned back on only if the non-master path turned it off, so a disable done
        // elsewhere is left alone.
        if (!_controller.Agent.enabled && _masterClientOff)
        {
            _controller.Agent.enabled = true;
            _masterClientOff = false;
        }

        //-- stunned
        if (_controller.IsStunned)
        {
            // A stunned bot drops its target and skips CheckForAttack, but CheckLevel below still
            // runs.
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

    /// <summary>
    /// Fixed skill build, applied once per level gained. _lastLevel starts at 0, so reaching level
    /// 1 learns skill 1. Levels 15 and above 16 add nothing. When several levels are gained between
    /// ticks, each of them adds its own step.
    /// </summary>
    private void CheckLevel()
    {
        // Over levels 1 to 16 the table adds four steps to skill 1 (ending at 3 from -1), four to
        // skill 2, four to skill 3 and three to the ultimate (ending at 2).
        while (_characteristics.Model.Level > _lastLevel)
        {
            _lastLevel++;
        
            switch (_lastLevel)
            {
                case  1:
                    _characteristics.Model.Skill01Level += 1;
                    break;
                
                case  2:
                    _characteristics.Model.Skill02Level += 1;
                    break;
                case  3:
                    _characteristics.Model.Skill01Level += 1;
                    break;                
                
                case  4:
                    _characteristics.Model.Skill02Level += 1;
                    break;
                
                case  5:
                    _characteristics.Model.Skill01Level += 1;
                    break;
                
                case  6:
                    _characteristics.Model.UltimateLevel += 1;
                    break;
                
                case  7:
                    _characteristics.Model.Skill01Level += 1;
                    break;
                
                case  8:
                    _characteristics.Model.Skill03Level += 1;
                    break;
                
                case  9:
                    _characteristics.Model.Skill02Level += 1;
                    break;
                
                case  10:
                    _characteristics.Model.Skill02Level += 1;
                    break;
                
                case  11:
                    _characteristics.Model.Skill03Level += 1;
                    break;

                case  12:
                    _characteristics.Model.UltimateLevel += 1;
                    break;
                
                case  13:
                    _characteristics.Model.Skill03Level += 1;
                    break;
                
                case  14:
                    _characteristics.Model.Skill03Level += 1;
                    break;

                case  16:
                    _characteristics.Model.UltimateLevel += 1;
                    break;
            }
        }
    }

    /// <summary>
    /// Both lists must keep the same order, because CheckForAttack pairs CanUseSkill[i] with
    /// SkillStarters[i] and with the skill script fields by index.
    /// </summary>
    private void InitSkill()
    {
        _dragonSlaveScript = GetComponentInChildren<DragonSlave>();
        _lightStrikeScript = GetComponentInChildren<LightStrikeArray>();
        _lagunaScript = GetComponentInChildren<LagunaBlade>();
        
        SkillStarters = new List<Action<bool>>()
        {
            _dragonSlaveScript.StartDragonSlave,
            _lightStrikeScript.StartLightStrike,
            _lagunaScript.StartUlt
        };
        
        CanUseSkill = new List<Func<bool>>()
        {
            _dragonSlaveScript.CanUse,
            _lightStrikeScript.CanUse,
            _lagunaScript.CanUse
        };
    }
    
    /// <summary>
    /// Each call ends at the first step that takes over: healing, move-back and the unsafe-zone
    /// retreat return early, and the last part chases and casts on AttackingPlayer.
    /// </summary>
    private void CheckForAttack()
    {
        //-- refresh
        if (_aiSafeZone == null)
        {
            // Unity treats a destroyed object as null, so a lost safe zone triggers a fresh lookup
            // of all markers.
            InitTargets();
        }

        //-- healing
        if (_characteristics.Model.HealthCurrent <= (_characteristics.Model.HealthMax * (0.4f / _characteristics.Model.Level))
            || _characteristics.Model.HealthCurrent <= (_characteristics.Model.HealthMax * 0.2))
        {
            // The threshold is the larger of 0.4/Level and 0.2 of HealthMax. With HealthMax 1000,
            // it is 400 at level 1 and 200 from level 2 on (level 3 gives 133, so the 200 clause
            // decides).
            _isHealing = true;
        }
        else if (_isHealing && _characteristics.Model.HealthCurrent >= _characteristics.Model.HealthMax * 0.95f)
        {
            // Healing ends only at 95% of HealthMax, not at the entry threshold.
            _isHealing = false;
        }
        
        if (_isHealing)
        {
            // Move is sent only while farther than 5 from the healer, so no orders are repeated
            // once there. The return blocks all fighting until healing ends.
            if (Calc.GetSqrDistLinear(_controller.transform.position, _positionOfHealing) > 5)
            {
                _controller.Move(_positionOfHealing);
            }
            
            return;
        }

        // Both values come from Calc.GetSqrDistLinear, and all the constants they are compared to
        // below are on that scale.
        var triggerZoneDistance = Calc.GetSqrDistLinear(transform.position, _aiSafeZone.transform.position);
        var towerListDistance = Calc.GetSqrDistLinear(transform.position, _aiDetectTowerPlayers.transform.position);
        
        //-- tower attack
        if (_lastTriggerTowerDistance > 0 && towerListDistance < _lastTriggerTowerDistance && towerListDistance < 80f)
        {
            // The branch runs only while the bot gets closer than the recorded value and is inside
            // 80. If that tower zone is not safe, or the bot is at 40% health or less, it drops
            // the target and heads for the safe zone, and the code still goes on.
            if ((!_aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * 0.4))
            {
                AttackingPlayer = null;
                _movingCloseToEnemy = false;
                
                _controller.Move(_aiSafeZone.transform.position);
            }
            
            _lastTriggerTowerDistance = towerListDistance;
        }

        // Moving away raises the recorded value, so a later step toward the tower is measured
        // against the farthest point reached.
        if (towerListDistance > _lastTriggerTowerDistance)
        {
            _lastTriggerTowerDistance = towerListDistance;
        }
        
        //-- distance
        var needCheckEnemy = false;

        // When the target gets closer by 10 or more than the recorded distance (say 50 then 38),
        // needCheckEnemy asks for a fresh detection scan. Moving away only raises the recorded
        // value.
        if (AttackingPlayer != null)
        {
            var distance = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
            if (distance < _lastEnemyDistance)
            {
                var diff = _lastEnemyDistance - distance;
                if (diff >= 10f)
                {
                    needCheckEnemy = true;
                }
            }
            else
            {
                _lastEnemyDistance = distance;
            }
        }

        // If someone other than the hitter recorded at target selection has hit the bot since, the
        // current target is dropped and detection starts over.
        if (needCheckEnemy && _controller.LastEnemyHitCharacteristics != _lastHitCharacteristics)
        {
            AttackingPlayer = null;
            needCheckEnemy = false;
        }

        // A hero (not a creep) that hit the bot this tick makes it respond. _lastHitHealth holds
        // last tick's health, so the drop is measured against one tick.
        if (!needCheckEnemy && _controller.LastEnemyHitCharacteristics && !_controller.LastEnemyHitCharacteristics.IsCreep && (_characteristics.Model.HealthCurrent < _lastHitHealth))
        {
            // Fight back above half health, or at half health or less when the hitter has less
            // current health than the bot. Otherwise consider retreating.
            if (_characteristics.Model.HealthCurrent > _characteristics.Model.HealthMax / 2 || (_characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax / 2 && _controller.LastEnemyHitCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent))
            {
                _moveBackMode = false;
                
                var enemyPlayerMovement = _controller.LastEnemyHitCharacteristics.GetComponent<PlayerMovement>();
                // The chase target is the hitter's DetectRaycasts child under its NPCScript, not
                // the hero root.
                var enemyDetector = enemyPlayerMovement.NPCScript.transform.Find("DetectRaycasts");
                
                // Already chasing this hitter: stop here so the move order is not reissued.
                if (AttackingPlayer == enemyDetector.gameObject)
                {
                    return;
                }
            
                AttackingPlayer = enemyDetector.gameObject;
                TargetController = _controller.LastEnemyHitCharacteristics.GetComponent<Controller>();
                _movingCloseToEnemy = true;                
            }
            else
            {
                // Retreat only when farther than 30 from the safe zone and the hitter is within
                // 60, and only if the previous qualifying hit was more than 3 seconds ago.
                if (triggerZoneDistance > 30f)
                {
                    var nenemyDistance = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
                    if (nenemyDistance < 60f && Time.time > _timeToBack + 3f)
                    {
                        _moveBackMode = true;
                    }

                    // _timeToBack moves to now on every qualifying hit, which restarts both the 3
                    // second gap above and the move-back timers.
                    _timeToBack = Time.time;
                    _lastHitHealth = _characteristics.Model.HealthCurrent;
                }
            }
        }
        
        // Keeps _lastHitHealth at this tick's health for the damage test on the next tick.
        if (!_characteristics.Model.HealthCurrent.Equals(_lastHitHealth))
        {
            _lastHitHealth = _characteristics.Model.HealthCurrent;
        }

        //-- for move back
        if (_moveBackMode && _controller.LastEnemyHitCharacteristics != null)
        {
            // Move-back keeps ordering a walk to the safe zone each tick. It ends once the hitter
            // is beyond 80 and 3 seconds have passed, or after 7 seconds in any case.
            _controller.Move(_aiSafeZone.transform.position);
    
            var nenemyDistance = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
            if ((nenemyDistance > 80f && Time.time > _timeToBack + 3f) || Time.time > _timeToBack + 7f)
            {
                _moveBackMode = false;
            }


            return;
        }
        
        //-- for move back
        if (!_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe && triggerZoneDistance > 40f && !_aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe)
        {
            // When both the own detect zone and the tower zone are unsafe and the safe zone is
            // farther than 40, the bot drops its target and walks back.
            AttackingPlayer = null;
            _controller.Move(_aiSafeZone.transform.position);
            
            return;
        }
        
        // With no target, a scan runs every tick when KeepTargets is on and every 0.2 seconds
        // otherwise. With a target it runs only when needCheckEnemy is set and 0.5 seconds have
        // passed.
        if ((Time.time > _lastCheckForDetecting + (_fieldOfView.KeepTargets ? 0 : 0.2f) && AttackingPlayer == null) || (Time.time > _lastCheckForDetecting + 0.5f && AttackingPlayer != null && needCheckEnemy))
        {
            List<Transform> transformsInRadius = new List<Transform>();
            Collider[] collidersInRadius = new Collider[0];
            if (_fieldOfView.KeepTargets)
            {
                transformsInRadius = _fieldOfView.TargetList;
            }
            else
            {
                collidersInRadius = Physics.OverlapSphere(transform.position, AttackRange, KillMask);
            }
            
            GameObject closestEnemy = null;
            var targetsWhithSentinel = new List<Transform>();
            
            // The loop bound and the element read use the same KeepTargets test, so only one of
            // the two collections is ever indexed.
            for (int i = 0; i < (_fieldOfView.KeepTargets ? transformsInRadius.Count : collidersInRadius.Length); i++)
            {
                var colliderTransform = _fieldOfView.KeepTargets ? transformsInRadius[i] : collidersInRadius[i].transform;
                if (colliderTransform == null)
                {
                    continue;
                }

                var isTarget = false;
                
                // An object named TowerShower counts when the Tower among its parent's children
                // belongs to the other team and is not destroyed.
                if (colliderTransform.name == "TowerShower")
                {
                    var tower = colliderTransform.parent.GetComponentInChildren<Tower>();
                    if (tower.IsSentinel != _characteristics.IsSentinel && !tower.IsDestroy)
                    {
                        isTarget = true;
                    }
                }
                else
                {
                    // Any other object counts when a PlayerCharacteristics above it is on the
                    // other team and its Controller is not dead.
                    var currentPlayerCharacteristic = colliderTransform.GetComponentInParent<PlayerCharacteristics>();
                    var currentController = colliderTransform.GetComponentInParent<Controller>();
                    if (currentPlayerCharacteristic != null && currentPlayerCharacteristic.IsSentinel != _characteristics.IsSentinel && !currentController.IsDie)
                    {
                        isTarget = true;
                    }
                }

                if (isTarget)
                {
                    targetsWhithSentinel.Add(colliderTransform);
                }
            }
            
            if (targetsWhithSentinel.Any())
            {
                // Candidates are tried in the order Calc.FindClosestTargetAndOrder returns, and
                // the first one accepted wins.
                var enemies = Calc.FindClosestTargetAndOrder(transform.position, targetsWhithSentinel);
                foreach (var target in enemies)
                {
                    if (!_fieldOfView.KeepTargets)
                    {
                        var directionToTarget = (target.transform.position - transform.position).normalized;

                        // Without KeepTargets a candidate needs a clear line: the ray starts 2
                        // units up and runs the Calc.GetDistance length against ObstacleMask.
                        var isObstacleHit = Physics.Raycast(transform.position + Vector3.up * 2f, directionToTarget,
                            Calc.GetDistance(transform.position, target.transform.position), ObstacleMask);

                        if (!isObstacleHit)
                        {
                            closestEnemy = target.gameObject;
                            break;
                        }
                    } 
                    else
                    {
                        closestEnemy = target.gameObject;
                        break;                        
                    }
                }
            }
            
            
            if (closestEnemy != null)
            {
                AttackingPlayer = closestEnemy;
                TargetController = closestEnemy.GetComponentInParent<Controller>();
                // The current last hitter is recorded so that a later different hitter can drop
                // this target.
                _lastHitCharacteristics = _controller.LastEnemyHitCharacteristics;
 
                _lastEnemyDistance = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
                _movingCloseToEnemy = true;
            }
            else if (_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe || _aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe)
            {
                // With nothing found, the bot heads for the opposing finish point only while one
                // of the two zones is safe; otherwise it keeps its last order.
                _controller.Move(_positionOfFinishing2);
            }
            _lastCheckForDetecting = Time.time;
        }
        
        if (AttackingPlayer != null)
        {
            // && binds tighter than ||: a dead target controller, or no controller on a destroyed
            // tower, ends the chase.
            if (TargetController != null && TargetController.IsDie || TargetController == null && AttackingPlayer.name == "TowerShower" && AttackingPlayer.transform.parent.GetComponentInChildren<Tower>().IsDestroy)
            {
                AttackingPlayer = null;
                TargetController = null;
                return;
            }

            Vector3 directionToTarget = (AttackingPlayer.transform.position - transform.position).normalized;
            var distToEnemy = Calc.GetDistance(transform.position, AttackingPlayer.transform.position);
            
            // The Calc.GetDistance result is compared with AttackRange + 1. A target past that
            // value is dropped.
            if (distToEnemy > AttackRange + 1)
            {
                AttackingPlayer = null;
                return;
            }

            // A target without a PlayerCharacteristics in its parents is dropped here.
            var enemyCharacteristcs = AttackingPlayer.GetComponentInParent<PlayerCharacteristics>();
            if (enemyCharacteristcs == null)
            {
                AttackingPlayer = null;
                return;                
            }
            
            // These flags and targetPosition are set once for the whole scan and are not reset per
            // candidate, so a flag set by one candidate still holds for the ones after it.
            var isTarget = false;
            var isTargetLow = false;
            var isTargetForUlt = false;
            var targetPosition = Vector3.zero;
            
            // The skill scan runs only when Time.time is more than 3 seconds past
            // _lastTimeForEnemyCheck.
            if (Time.time > _lastTimeForEnemyCheck + 3f)
            {
                List<Transform> transformsInRadius = new List<Transform>();
                Collider[] collidersInRadius = new Collider[0];
                if (_fieldOfView.KeepTargets)
                {
                    transformsInRadius = _fieldOfView.TargetList;
                }
                else
                {
                    // This overlap uses a fixed radius of 30, not AttackRange.
                    collidersInRadius = Physics.OverlapSphere(transform.position, 30, KillMask);
                }

                int enemiesInList = 0;

                for (int i = 0; i < (_fieldOfView.KeepTargets ? transformsInRadius.Count : collidersInRadius.Length); i++)
                {
                    var colliderTransform = _fieldOfView.KeepTargets ? transformsInRadius[i] : collidersInRadius[i].transform;
                    if (colliderTransform == null)
                    {
                        continue;
                    }

                    // Towers are never skill targets; only units with a Controller and
                    // PlayerCharacteristics on the other team get through.
                    if (colliderTransform.name == "TowerShower")
                    {
                        continue;
                    }

                    var currentPlayerCharacteristic = colliderTransform.GetComponentInParent<PlayerCharacteristics>();
                    var currentController = colliderTransform.GetComponentInParent<Controller>();
                    if (currentController == null || currentPlayerCharacteristic == null || currentPlayerCharacteristic.IsSentinel == _characteristics.IsSentinel)
                    {
                        continue;
                    }
                    
                    var squareDist = Calc.GetSqrDistLinear(currentController.transform.position, transform.position);
                    // Kill threshold for skill 1: 85 + 75 per skill level, so an unlearned skill
                    // (-1) gives 10, level 0 gives 85 and level 3 gives 310.
                    var minDmgForSkill = 85 + _characteristics.Model.Skill01Level * 75;

                    // && binds before ||: a non-bot creep at or below the threshold, or a
                    // non-creep at or below threshold + 50, counts as killable.
                    if (currentPlayerCharacteristic.IsCreep && !currentPlayerCharacteristic.IsBot && currentPlayerCharacteristic.Model.HealthCurrent <= minDmgForSkill || !currentPlayerCharacteristic.IsCreep && currentPlayerCharacteristic.Model.HealthCurrent <= minDmgForSkill + 50)
                    {
                        enemiesInList++;
                        // Each second killable unit sets all three flags and aims at that unit.
                        // The counter then resets, so the fourth, sixth and later ones trigger
                        // again.
                        if (enemiesInList == 2)
                        {
                            enemiesInList = 0;
            
                            isTarget = true;
                            isTargetLow = true;
                            isTargetForUlt = true;
                            targetPosition = currentPlayerCharacteristic.transform.position;
                        }
                    }
                    
                    // Skill 1 also fires on a hero or bot within 100 that stands still and has
                    // more health than the bot.
                    if (!isTarget && squareDist < 100f && !currentController.IsMoving)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent > _characteristics.Model.HealthCurrent)
                            {
                                isTarget = true;
                                targetPosition = currentController.transform.position;
                            }
                        }
                    }
                    
                    // Or on a hero or bot within 150 at 40% health or less.
                    if (!isTarget && squareDist < 150f)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent <= currentPlayerCharacteristic.Model.HealthMax * 0.4)
                            {
                                isTarget = true;
                                targetPosition = currentController.transform.position;
                            }    
                        }
                    }
                    
                    // Cast skill 1 at targetPosition when 8 seconds have passed since the last
                    // cast, it is learned and its script allows use. A zero targetPosition counts
                    // as no aim.
                    if (Time.time > _dragonPause + 8f && isTarget && targetPosition != Vector3.zero
                        && _characteristics.Model.Skill01Level > -1 && CanUseSkill[0]())
                    {
                        _dragonSlaveScript.SetTargetPosition(targetPosition);
                        SkillStarters[0](false);
                        _dragonPause = Time.time;
                    }
                    
                    // Skill 2 triggers on a hero or bot within 150 at 30% health or less.
                    if (!isTargetLow && squareDist < 150f)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent <= currentPlayerCharacteristic.Model.HealthMax * 0.3)
                            {
                                isTargetLow = true;
                                targetPosition = currentPlayerCharacteristic.transform.position;
                            }
                        }
                    }
                    
                    // Or on a hero or bot within 80 that has more health than the bot.
                    if (!isTargetLow && squareDist < 80f)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent > _characteristics.Model.HealthCurrent)
                            {
                                isTargetLow = true;
                                targetPosition = currentPlayerCharacteristic.transform.position;
                            }    
                        }
                    }
                    
                    if (!isTargetLow)
                    {
                        // Or at a distance of at least 90, on a hero or bot below 80 + 40 per
                        // skill 2 level (level 0 gives 80, level 3 gives 200).
                        var minDamageForSkill = 80 + _characteristics.Model.Skill02Level * 40;

                        if (squareDist >= 90)
                        {
                            if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                            {
                                if (currentPlayerCharacteristic.Model.HealthCurrent < minDamageForSkill)
                                {
                                    isTargetLow = true;

                                    if (currentController.IsMoving)
                                    {
                                        // A moving unit is aimed 2 units ahead along its forward
                                        // direction.
                                        targetPosition = currentController.transform.position + currentController.transform.forward * 2;
                                    }
                                    else
                                    {
                                        targetPosition = currentController.transform.position;
                                    }
                                }      
                            }
                        }
                    }
                    
                    // Cast skill 2 with a 7 second pause, under the same learned and CanUse checks
                    // as skill 1.
                    if (Time.time > _lightPause + 7f && isTargetLow && targetPosition != Vector3.zero
                        && _characteristics.Model.Skill02Level > -1 && CanUseSkill[1]())
                    {
                        _lightStrikeScript.SetTargetPosition(targetPosition);
                        SkillStarters[1](false);
                        _lightPause = Time.time;
                    }
                    
                    // Ultimate threshold: 450 + 200 per ultimate level, so level 0 gives 450 and
                    // level 2 gives 850.
                    var minDmgForUlt = 450 + _characteristics.Model.UltimateLevel * 200;

                    // The ultimate triggers on a hero or bot within 80 that has less health than
                    // the bot, or at any scanned distance when its health is below the threshold
                    // minus 10.
                    if (squareDist < 80f)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent < _characteristics.Model.HealthCurrent)
                            {
                                isTargetForUlt = true;
                            }  
                        }
                    }
                    
                    if (!isTargetForUlt)
                    {
                        if (!currentPlayerCharacteristic.IsCreep || currentPlayerCharacteristic.IsBot)
                        {
                            if (currentPlayerCharacteristic.Model.HealthCurrent < minDmgForUlt - 10)
                            {
                                isTargetForUlt = true;    
                            }    
                        }
                    }
                    
                    // The ultimate is pointed at the candidate of the current loop pass, not at
                    // targetPosition, with a 70 second pause.
                    if (Time.time > _bladePause + 70f && isTargetForUlt
                        && _characteristics.Model.UltimateLevel > -1 && CanUseSkill[2]())
                    {
                        _lagunaScript.SetCatchedEnemy(currentPlayerCharacteristic.gameObject);
                        SkillStarters[2](false);
                        _bladePause = Time.time;
                    }
                }
            }
            
            _lastHealth = _characteristics.Model.HealthCurrent;

            // The line to the target is checked from 2 units up against ObstacleMask, over the
            // Calc.GetDistance length.
            var isObstacleHit = Physics.Raycast(transform.position + Vector3.up * 2f, directionToTarget, distToEnemy, ObstacleMask);
            if (!isObstacleHit)
            {
                // The chase order is sent once per newly chosen target; clearing the flag stops it
                // from being reissued every tick.
                if (_movingCloseToEnemy)
                {
                    _controller.Move(AttackingPlayer.transform, true);
                }

                _movingCloseToEnemy = false;
            }
            else
            {
                // A blocked line of sight drops the target, and detection can pick again on the
                // next tick.
                AttackingPlayer = null;
                TargetController = null;
            }
        }

        // With no target left, any obstacle object on the controller is switched off and the
        // NavMesh agent is turned back on so the bot can walk.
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
