/*
 * Runs a bot hero's decisions on the master client. Each physics step it retreats to a healing
 * point when health is low and backs away from tower and danger zones. Otherwise it picks the
 * nearest enemy it can reach, casts up to three skills on it and moves toward it. OnEnable gathers
 * components and, for the owning view, resets the hero model and finds the scene markers through
 * InitTargets. FixedUpdate then re-runs InitTargets when the side flips, disables the navigation
 * agent on other clients, and otherwise calls CheckForAttack and CheckLevel. The current target,
 * remembered distances and cast timestamps stay in fields between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public class AIZeus : MonoBehaviour
{
	/// <summary>
	/// Radius of the OverlapSphere enemy search; a locked target is dropped once its straight-line
	/// distance exceeds AttackRange + 1.
	/// </summary>
	public float AttackRange = 20f;
	/// <summary>
	/// Index-matched with SkillStarters: 0 arc lightning, 1 lightning bolt, 2 thunder; both lists
	/// are built in InitSkill.
	/// </summary>
	public List<Func<bool>> CanUseSkill;
	public List<Action<bool>> SkillStarters;
	public GameObject AttackRangeObject;
	public LayerMask ObstacleMask, KillMask;
	public GameObject AttackingPlayer;
	public Controller TargetController;
	private bool _isHealing;
	/// <summary>
	/// Last cast times, started negative so each skill is ready early: arc needs Time.time &gt;
	/// -1.6 + 1.6 = 0, bolt &gt; -5 + 6 = 1, thunder &gt; -90 + 90 = 0.
	/// </summary>
	private float _arcLightningPause = -1.6f, _boltPause = -5f, _thunderPause = -90f, _lastCheckForDetecting;
	private Transform _spawnFollowing;
	/// <summary>
	/// Filled in InitTargets by side: Finishing1 is the first move goal, and Finishing2 is where
	/// the bot heads when a scan finds nobody and a zone is safe.
	/// </summary>
	private Vector3 _positionOfFinishing1, _positionOfHealing, _positionOfFinishing2;
	private Controller _controller;
	private PlayerCharacteristics _characteristics;
	private GeneralPlayerSettings _generalPlayerSettings;
	private PhotonView _photonViewObject;
	private bool _movingCloseToEnemy;
	private FieldOfView _fieldOfView;
	private GameObject _aiDetectPlayers, _aiSafeZone, _aiDetectTowerPlayers;
	/// <summary>
	/// _masterClientOff marks that this script turned the agent off, so only that case is
	/// re-enabled when this client becomes master.
	/// </summary>
	private bool _initSentinel, _masterClientOff, _isFirstInited;
	private GameObject _players, _botPlaceS, _botPlaceD;
	private LightningBolt _lightningBoltScript;
	private ArcLightning _arcLightningScript;
	private ThundergodsWrath _thundergodsScript;
	private bool _moveBackMode;
	private float _timeToBack;
	/// <summary>
	/// Health seen on the previous step; a lower current value means a hit was taken.
	/// </summary>
	private double _lastHitHealth;
	/// <summary>
	/// Squared distance to the target, raised whenever the target is not closer, so it holds the
	/// farthest value since lock-on.
	/// </summary>
	private float _lastEnemyDistance;
	private PlayerCharacteristics _lastHitCharacteristics;
	/// <summary>
	/// Squared distance to the tower detect zone from earlier steps; starting at 0 keeps the
	/// retreat check off until a value is stored.
	/// </summary>
	private float _lastTriggerTowerDistance;
	/// <summary>
	/// Highest level already handed out by CheckLevel.
	/// </summary>
	private int _lastLevel;
	private double _lastHealth;

	private void OnEnable()
	{
		// Component lookup, skill wiring and the model reset run on the first enable only.
		if (!_isFirstInited)
		{
			_characteristics = GetComponent<PlayerCharacteristics>();
			_generalPlayerSettings = GetComponentInChildren<GeneralPlayerSettings>();
			_fieldOfView = _characteristics.Vision.GetComponent<FieldOfView>();
			_controller = GetComponent<Controller>();
			_photonViewObject = GetComponentInParent<PhotonView>();
			_generalPlayerSettings.SetHeroCharacteristics(_characteristics, 4);
			InitSkill();
			// Skill levels of -1 mean not learned, because every cast requires a level above -1;
			// Level 1 lets the first CheckLevel call apply case 1.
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
			AttackRangeObject.SetActive(true);

		// Copies owned by another client snap their parent to the local origin and skip all AI
		// setup.
		if (!_photonViewObject.isMine)
		{
			transform.parent.localPosition = Vector3.zero;
			return;
		}

		_fieldOfView.KeepTargets = true;
		_initSentinel = _characteristics.IsSentinel;
		InitTargets();
		_isFirstInited = true;
	}

	/// <summary>
	/// Finds scene markers by name for this bot's side; CheckForAttack needs all of them, and each
	/// named object must exist.
	/// </summary>
	private void InitTargets()
	{
		_botPlaceS = GameObject.Find("BotSent");
		_botPlaceD = GameObject.Find("BotDire");
		_players = GameObject.FindGameObjectWithTag("ZeroPointPlayers");
		if (_characteristics.IsSentinel)
		{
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
		// Only the master client gives the opening move order.
		if (PhotonNetwork.isMasterClient)
			_controller.Move(_positionOfFinishing1);

		if (_characteristics.IsSentinel)
		{
			_aiDetectPlayers = GameObject.Find("AI_DETECT_PLAYERS_SENT");
			_aiSafeZone = GameObject.Find("AI_SAFE_ZONE_SENT");
			// The tower detect zone taken is the one named for the opposite side.
			_aiDetectTowerPlayers = GameObject.Find("AI_DETECT_PLAYERS_TOWER_DIRE");
		}
		else
		{
			_aiDetectPlayers = GameObject.Find("AI_DETECT_PLAYERS_DIRE");
			_aiSafeZone = GameObject.Find("AI_SAFE_ZONE_DIRE");
			_aiDetectTowerPlayers = GameObject.Find("AI_DETECT_PLAYERS_TOWER_SENT");
		}
	}

	private void FixedUpdate()
	{
		// A team change re-resolves every side-specific marker.
		if (_initSentinel != _characteristics.IsSentinel)
		{
			InitTargets();
			_initSentinel = _characteristics.IsSentinel;
		}
		// Turning KeepTargets off switches scanning from the field-of-view list to physics overlap
		// checks.
		if (_characteristics.IsSentinel != (Picker.TeamIndex == 0))
			_fieldOfView.KeepTargets = false;
		if (!PhotonNetwork.isMasterClient)
		{
			_controller.Agent.enabled = false;
			_masterClientOff = true;
		}
		else
		{
			if (!_controller.Agent.enabled && _masterClientOff)
			{
				_controller.Agent.enabled = true;
				_masterClientOff = false;
			}
			// A stunned bot drops its target and skips attacking, but still levels up.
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

	private void CheckLevel()
	{
		// Spends one skill point per new level; a jump of several levels at once applies the case
		// of each level passed, and level 15 or above 16 grants nothing.
		while (_characteristics.Model.Level > _lastLevel)
		{
			// _lastLevel starts at 0, so Level 1 runs case 1: Skill02Level goes from -1 to 0 and
			// the bolt becomes usable.
			_lastLevel++;
			switch (_lastLevel)
			{
				case 1:
					_characteristics.Model.Skill02Level++;
					break;
				case 2:
					_characteristics.Model.Skill01Level++;
					break;
				case 3:
					_characteristics.Model.Skill02Level++;
					break;
				case 4:
					_characteristics.Model.Skill02Level++;
					break;
				case 5:
					_characteristics.Model.Skill01Level++;
					break;
				case 6:
					_characteristics.Model.UltimateLevel++;
					break;
				case 7:
					_characteristics.Model.Skill03Level++;
					break;
				case 8:
					_characteristics.Model.Skill03Level++;
					break;
				case 9:
					_characteristics.Model.Skill02Level++;
					break;
				case 10:
					_characteristics.Model.Skill01Level++;
					break;
				case 11:
					_characteristics.Model.Skill03Level++;
					break;
				case 12:
					_characteristics.Model.UltimateLevel++;
					break;
				case 13:
					_characteristics.Model.Skill03Level++;
					break;
				case 14:
					_characteristics.Model.Skill01Level++;
					break;
				case 16:
					_characteristics.Model.UltimateLevel++;
					break;
			}
		}
	}

	private void InitSkill()
	{
		_arcLightningScript = GetComponentInChildren<ArcLightning>();
		_lightningBoltScript = GetComponentInChildren<LightningBolt>();
		_thundergodsScript = GetComponentInChildren<ThundergodsWrath>();
		// CheckForAttack reads these lists by index, so the order of the three entries must match.
		SkillStarters = new List<Action<bool>>
		{
			_arcLightningScript.StartArcLightning,
			_lightningBoltScript.StartLightningBolt,
			_thundergodsScript.StartThunder
		};
		CanUseSkill = new List<Func<bool>>
		{
			_arcLightningScript.CanUse,
			_lightningBoltScript.CanUse,
			_thundergodsScript.CanUse
		};
	}

	private void CheckForAttack()
	{
		// Markers can be lost, for example after a side change, so they are looked up again before
		// use.
		if (_aiSafeZone == null)
		{
			InitTargets();
		}
		// Healing starts at health ≤ max × 0.4 / Level or ≤ 20% of max, whichever is higher. For
		// example, Level 1 gives 40% and Level 4 gives 10%, so 20% applies. Healing stops only at
		// 95%.
		if (_characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * (0.4f / _characteristics.Model.Level) || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * 0.2)
			_isHealing = true;
		else if (_isHealing && _characteristics.Model.HealthCurrent >= _characteristics.Model.HealthMax * 0.95f)
			_isHealing = false;
		if (_isHealing)
		{
			// Moves until within squared distance 5, and returns either way, so the bot never
			// fights while healing.
			if (Calc.GetSqrDistLinear(_controller.transform.position, _positionOfHealing) > 5)
				_controller.Move(_positionOfHealing);
			return;
		}
		var warriorZoneSqrDist = Calc.GetSqrDistLinear(transform.position, _aiSafeZone.transform.position);
		var towerZoneSqrDist = Calc.GetSqrDistLinear(transform.position, _aiDetectTowerPlayers.transform.position);
		// Retreats when it is getting closer to the tower zone and is within squared distance 80,
		// if that zone is not safe or health is at 40% or less.
		if (_lastTriggerTowerDistance > 0 && towerZoneSqrDist < _lastTriggerTowerDistance && towerZoneSqrDist < 80)
		{
			if (!_aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe || _characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax * 0.4)
			{
				AttackingPlayer = null;
				_movingCloseToEnemy = false;
				_controller.Move(_aiSafeZone.transform.position);
			}
			_lastTriggerTowerDistance = towerZoneSqrDist;
		}

		if (towerZoneSqrDist > _lastTriggerTowerDistance)
			_lastTriggerTowerDistance = towerZoneSqrDist;

		var isForceCatch = false;
		// Force catch: the target came at least 10 squared units closer than the stored farthest
		// distance, for example from 100 to 85.
		if (AttackingPlayer != null)
		{
			var enemyDist = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
			if (enemyDist < _lastEnemyDistance)
			{
				var difference = _lastEnemyDistance - enemyDist;
				if (difference >= 10)
					isForceCatch = true;
			}
			else
				_lastEnemyDistance = enemyDist;
		}

		// A force catch is cancelled if the last enemy to hit this bot has changed since the
		// target was chosen.
		if (isForceCatch && (_controller.LastEnemyHitCharacteristics != _lastHitCharacteristics))
		{
			AttackingPlayer = null;
			isForceCatch = false;
		}

		// After a hit from a non-creep, the bot fights back if above half health or if the
		// attacker is weaker. Otherwise it starts backing off, at most once per 3 s, when more
		// than squared distance 30 from the safe zone and the attacker is within 60.
		if (!isForceCatch && _controller.LastEnemyHitCharacteristics && !_controller.LastEnemyHitCharacteristics.IsCreep && _characteristics.Model.HealthCurrent < _lastHitHealth)
		{
			if (_characteristics.Model.HealthCurrent > _characteristics.Model.HealthMax / 2 || (_characteristics.Model.HealthCurrent <= _characteristics.Model.HealthMax / 2 && _controller.LastEnemyHitCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent))
			{
				_moveBackMode = false;
				var enemyPlayerMovement = _controller.LastEnemyHitCharacteristics.GetComponent<PlayerMovement>();
				var detectRaycast = enemyPlayerMovement.NPCScript.transform.Find("DetectRaycasts");
				// Already targeting this attacker, so the rest of the step is skipped.
				if (AttackingPlayer == detectRaycast.gameObject)
					return;
				AttackingPlayer = detectRaycast.gameObject;
				TargetController = _controller.LastEnemyHitCharacteristics.GetComponent<Controller>();
				_movingCloseToEnemy = true;
			}
			else
			{
				if (warriorZoneSqrDist > 30)
				{
					var enemyDistance = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
					if (enemyDistance < 60 && Time.time > _timeToBack + 3)
					{
						_moveBackMode = true;
						_timeToBack = Time.time;
					}
					_lastHitHealth = _characteristics.Model.HealthCurrent;
				}
			}
		}

		// Keeps the health baseline in step so the next drop can be detected.
		if (!_characteristics.Model.HealthCurrent.Equals(_lastHitHealth))
			_lastHitHealth = _characteristics.Model.HealthCurrent;
		if (_moveBackMode && _controller.LastEnemyHitCharacteristics != null)
		{
			_controller.Move(_aiSafeZone.transform.position);
			var enemyDistance = Calc.GetSqrDistLinear(_controller.LastEnemyHitCharacteristics.transform.position, transform.position);
			// && binds before ||: backing off ends past squared distance 80 once 3 s have passed,
			// or after 7 s in any case.
			if (enemyDistance > 80 && Time.time > _timeToBack + 3 || Time.time > _timeToBack + 7)
				_moveBackMode = false;

			return;
		}

		// Both zones are unsafe and the bot is far from its safe zone, so it drops the target and
		// falls back.
		if (!_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe && (warriorZoneSqrDist > 40) && !_aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe)
		{
			AttackingPlayer = null;
			_controller.Move(_aiSafeZone.transform.position);
			return;
		}

		// With no target, scans every step under KeepTargets and every 0.2 s otherwise; with a
		// target, scans every 0.5 s, and only during a force catch.
		if (((Time.time > _lastCheckForDetecting + (_fieldOfView.KeepTargets ? 0 : 0.2f)) && AttackingPlayer == null) || ((Time.time > _lastCheckForDetecting + 0.5) && AttackingPlayer != null && isForceCatch))
		{
			List<Transform> playerList = new List<Transform>();
			Collider[] hitColliders = new Collider[0];
			if (_fieldOfView.KeepTargets)
				playerList = _fieldOfView.TargetList;
			else
			{
				hitColliders = Physics.OverlapSphere(transform.position, AttackRange, KillMask);
			}
			GameObject enemyFinded = null;
			List<Transform> enemyTargets = new List<Transform>();
			for (int i = 0; i < (_fieldOfView.KeepTargets ? playerList.Count : hitColliders.Length); i++)
			{
				var target = _fieldOfView.KeepTargets ? playerList[i] : hitColliders[i].transform;
				if (!target)
					continue;
				var isEnemy = false;
				// Tower markers are recognised by name and count as enemies when they are on the
				// other side and not destroyed.
				if (target.name == "TowerShower")
				{
					var towerScript = target.parent.GetComponentInChildren<Tower>();
					if (towerScript.IsSentinel != _characteristics.IsSentinel && !towerScript.IsDestroy)
						isEnemy = true;
				}
				else
				{
					// Anything else needs a PlayerCharacteristics from the other side whose
					// Controller is not dead.
					var enemy = target.GetComponentInParent<PlayerCharacteristics>();
					var controller = target.GetComponentInParent<Controller>();
					if (enemy != null && enemy.IsSentinel != _characteristics.IsSentinel && !controller.IsDie)
						isEnemy = true;
				}

				if (isEnemy)
				{
					enemyTargets.Add(target);
				}
			}
			if (enemyTargets.Any())
			{
				// Candidates are ordered nearest first. Overlap hits need a clear line from 2
				// units up, while field-of-view targets are taken as they are.
				var enemies = Calc.FindClosestTargetAndOrder(transform.position, enemyTargets);
				foreach (var player in enemies)
				{
					if (!_fieldOfView.KeepTargets)
					{
						Vector3 direction = (player.transform.position - transform.position).normalized;
						if (!Physics.Raycast(transform.position + Vector3.up * 2, direction, Calc.GetDistance(transform.position, player.transform.position), ObstacleMask))
						{
							enemyFinded = player.gameObject;
							break;
						}
					}
					else
					{
						enemyFinded = player.gameObject;
						break;
					}
				}
			}
			if (enemyFinded != null)
			{
				AttackingPlayer = enemyFinded;
				TargetController = enemyFinded.GetComponentInParent<Controller>();
				// Records the attacker and distance that the force-catch tests compare against.
				_lastHitCharacteristics = _controller.LastEnemyHitCharacteristics;
				_lastEnemyDistance = Calc.GetSqrDistLinear(transform.position, AttackingPlayer.transform.position);
				_movingCloseToEnemy = true;
			}
			else
			{
				// If nobody is found but a zone is safe, the bot advances toward Finishing2.
				if (_aiDetectPlayers.GetComponent<TriggerZone>().IsSafe || _aiDetectTowerPlayers.GetComponent<TriggerZone>().IsSafe)
					_controller.Move(_positionOfFinishing2);
			}
			_lastCheckForDetecting = Time.time;
		}

		if (AttackingPlayer != null)
		{
			if ((TargetController != null && TargetController.IsDie) || (TargetController == null && AttackingPlayer.name == "TowerShower" && AttackingPlayer.transform.parent.GetComponentInChildren<Tower>().IsDestroy))
			{
				AttackingPlayer = null;
				TargetController = null;
				return;
			}

			Vector3 directionToTarget = (AttackingPlayer.transform.position - transform.position).normalized;
			var distanceToEnemy = Calc.GetDistance(transform.position, AttackingPlayer.transform.position);
			// For example, with AttackRange 20 a target farther than 21 units is released.
			if (distanceToEnemy > AttackRange + 1)
			{
				AttackingPlayer = null;
				return;
			}
			// Targets with no parent PlayerCharacteristics are released here, so they are never
			// cast on or chased.
			var enemyCharacteristics = AttackingPlayer.GetComponentInParent<PlayerCharacteristics>();
			if (enemyCharacteristics == null)
			{
				AttackingPlayer = null;
				return;
			}
			// Arc lightning conditions are tried in order and the first true one wins. For
			// example, a non-creep enemy with 60 health passes the second test. Creeps only count
			// when they are bots.
			var condition = false;
			if (distanceToEnemy < (20) && Time.time > _arcLightningPause + 10 && Random.Range(0, 100) < 50)
				condition = true;

			if (!condition)
			{
				condition = ((!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent < 70);
				if (!condition)
				{
					condition = distanceToEnemy < 10 && ((!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent < 140);
					if (!condition)
					{
						condition = ((distanceToEnemy < (20) &&
									  (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) &&
									  (enemyCharacteristics.Model.HealthCurrent > _characteristics.Model.HealthCurrent && Time.time > _arcLightningPause + 5) && Random.Range(0, 100) < 40));
					}
				}
			}
			// Needs 1.6 s since the last arc, a learned skill and CanUse returning true.
			if ((Time.time > _arcLightningPause + 1.6f) && condition && _characteristics.Model.Skill01Level > -1 && CanUseSkill[0]())
			{
				_arcLightningScript.SetCatchedEnemy(enemyCharacteristics.gameObject);
				SkillStarters[0](false);
				_arcLightningPause = Time.time;
			}

			// The bolt targets a non-creep or bot with 220 health or less, or with less health
			// than this bot, within 12 units, and at most every 6 s.
			condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent <= 220;
			if (!condition)
				condition = (!enemyCharacteristics.IsCreep || enemyCharacteristics.IsBot) && enemyCharacteristics.Model.HealthCurrent < _characteristics.Model.HealthCurrent;

			if ((distanceToEnemy < 12) && (Time.time > _boltPause + 6) && condition && _characteristics.Model.Skill02Level > -1 && CanUseSkill[1]())
			{
				_lightningBoltScript.SetCatchedEnemy(enemyCharacteristics.gameObject);
				SkillStarters[1](false);
				_boltPause = Time.time;
			}

			if (_characteristics.Model.UltimateLevel > -1 && (Time.time > (_thunderPause + 90)))
			{
				// For example, UltimateLevel 0 gives 225, so any enemy hero or bot under 205
				// health that is farther than squared distance 150 triggers one cast, then waits
				// 90 s.
				var damage = 225 + _characteristics.Model.UltimateLevel * 100;
				var players = _players.GetComponentsInChildren<Controller>().ToList();
				var botsSent = _botPlaceS.GetComponentsInChildren<Controller>().ToList();
				var botsDire = _botPlaceD.GetComponentsInChildren<Controller>().ToList();
				players.AddRange(botsSent);
				players.AddRange(botsDire);
				foreach (var player in players)
				{
					if (player.Characteristics.IsSentinel != _characteristics.IsSentinel && !player.IsDie)
					{
						if (!player.Characteristics.IsCreep || player.Characteristics.IsBot)
						{
							if (player.Characteristics.Model.HealthCurrent < damage - 20)
							{
								var distance = Calc.GetSqrDistLinear(player.transform.position, transform.position);
								if (distance > 150)
								{
									SkillStarters[2](false);
									_thunderPause = Time.time;
									break;
								}
							}
						}
					}
				}
			}

			_lastHealth = _characteristics.Model.HealthCurrent;
			// With a clear line from 2 units up, the move order is issued once per lock-on; a
			// blocked line drops the target.
			if (!Physics.Raycast(transform.position + Vector3.up * 2, directionToTarget, distanceToEnemy, ObstacleMask))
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
		// When there is no target and the agent is off, the obstacle is hidden and the agent is
		// turned back on.
		if (AttackingPlayer == null && !_controller.Agent.enabled)
		{
			if (_controller.Obstacle)
				_controller.Obstacle.SetActive(false);
			_controller.Agent.enabled = true;
		}
	}
}
