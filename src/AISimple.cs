/*
 * Runs a lane creep's AI over Photon. OnEnable reads the lane from the PhotonView object's name,
 * finds two finish points, and on the master client starts the creep toward the first one. Each
 * physics tick, only the master client runs the AI: it finds enemy towers and characters, either
 * from the FieldOfView target list or from a physics sphere, and targets the nearest one in view.
 * With no target, the creep walks to the first finish point and then the second. Other clients
 * disable the nav agent and turn it back on, with fresh finish points, once they become master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AISimple : MonoBehaviour
{
	private void OnEnable()
	{
		this._photonViewObject = base.GetComponentInParent<PhotonView>();
		string creepName = this._photonViewObject.gameObject.name.ToUpper();
		// The lane is 1 when the name contains TOP, 2 when it contains BOTTOM and 0 otherwise; TOP
		// is checked first, so a name with both gives 1.
		this._lineNumber = (creepName.Contains("TOP") ? 1 : (creepName.Contains("BOTTOM") ? 2 : 0));
		this._fieldOfView = this.Characteristics.Vision.GetComponent<FieldOfView>();
		this._controller = base.GetComponent<Controller>();
		this.SetFinishPosition();
		if (!this.AttackRangeObject.activeSelf)
		{
			this.AttackRangeObject.SetActive(true);
		}
		if (!this._photonViewObject.isMine)
		{
			// Remote copies are moved under the object tagged ZeroPointCreeps and set to its
			// origin, and they return before KeepTargets is set.
			base.transform.parent.SetParent(GameObject.FindGameObjectWithTag("ZeroPointCreeps").transform);
			base.transform.parent.localPosition = Vector3.zero;
			return;
		}
		if (PhotonNetwork.isMasterClient)
		{
			this._controller.Move(this._positionOfFinishing1);
		}
		this._fieldOfView.KeepTargets = true;
	}

	private void SetFinishPosition()
	{
		string laneSuffix = (this._lineNumber == 1) ? "Top" : ((this._lineNumber == 2) ? "Bottom" : string.Empty);
		// A Sentinel creep heads for its own Sentinel point first and the Dire point second, and a
		// Dire creep the reverse; for lane 2 a Sentinel creep's first point is
		// "FinishPointSentBottom". Each named object must exist in the scene.
		this._positionOfFinishing1 = (this.Characteristics.IsSentinel ? GameObject.Find("FinishPointSent" + laneSuffix).transform.position : GameObject.Find("FinishPointDire" + laneSuffix).transform.position);
		this._positionOfFinishing2 = (this.Characteristics.IsSentinel ? GameObject.Find("FinishPointDire" + laneSuffix).transform.position : GameObject.Find("FinishPointSent" + laneSuffix).transform.position);
	}

	public void SetCharacteristics()
	{
		this.Characteristics.Model.SpeedOfMove = 325.0;
		this.Characteristics.Model.BaseAttackSpeed = 1.0f;
		// Melee and ranged stats differ; for example, melee gets range 50, damage 19 to 23 and 550
		// health, while ranged gets range 400, damage 21 to 26 and 300 health.
		this.Characteristics.Model.AttackRange = (this.Characteristics.IsMelee ? 50 : 400);
		this.Characteristics.Model.AttackStrengthMin = (this.Characteristics.IsMelee ? 19 : 21);
		this.Characteristics.Model.AttackStrengthMax = (this.Characteristics.IsMelee ? 23 : 26);
		this.Characteristics.Model.HealthMax = (this.Characteristics.IsMelee ? 550 : 300);
		this.Characteristics.Model.HealthCurrent = (this.Characteristics.IsMelee ? 550 : 300);
		this.Characteristics.Model.AttackMaxAnim = this.Characteristics.IsMelee ? 3 : 2;
		this.Characteristics.Model.BaseHealthRegen = (this.Characteristics.IsMelee ? 0.5 : 2.0);
		this.Characteristics.Model.StartArmor = (this.Characteristics.IsMelee ? 2 : 0);
	}

	private void FixedUpdate()
	{
		// When the creep's IsSentinel does not match whether Picker.TeamIndex is 0, KeepTargets is
		// switched off and scans fall back to OverlapSphere.
		if (this.Characteristics.IsSentinel != (Picker.TeamIndex == 0))
		{
			this._fieldOfView.KeepTargets = false;
		}
		if (!PhotonNetwork.isMasterClient)
		{
			this._controller.Agent.enabled = false;
			this._masterClientOff = true;
			return;
		}
		// The master role has just come to this client, so the finish points are recomputed and
		// the agent is turned back on.
		if (!this._controller.Agent.enabled && this._masterClientOff)
		{
			this.SetFinishPosition();
			this._controller.Agent.enabled = true;
			this._masterClientOff = false;
		}
		// A stunned creep drops its target and skips target checks on this tick.
		if (this._controller.IsStunned)
		{
			if (this.AttackingPlayer)
			{
				this.AttackingPlayer = null;
				return;
			}
		}
		else
		{
			this.CheckForAttack();
		}
	}

	private void CheckForAttack()
	{
		bool needCheckEnemy = false;
		if (this.AttackingPlayer != null)
		{
			// The squared distance to the target is compared with the largest one recorded. If it
			// drops by at least 6 (for example from 100 to 93), a rescan is flagged; if it grows,
			// the new value is stored.
			float sqrDistLinear = Calc.GetSqrDistLinear(base.transform.position, this.AttackingPlayer.transform.position);
			if (sqrDistLinear < this._lastEnemyDistance)
			{
				if (this._lastEnemyDistance - sqrDistLinear >= 6f)
				{
					needCheckEnemy = true;
				}
			}
			else
			{
				this._lastEnemyDistance = sqrDistLinear;
			}
		}
		// A rescan only goes ahead when the controller's last hitter has changed since this target
		// was picked; in that case the target is dropped.
		if (needCheckEnemy && this._controller.LastEnemyHitCharacteristics != this._lastHitCharacteristics)
		{
			this.AttackingPlayer = null;
			needCheckEnemy = false;
		}
		// With no target, a scan runs every tick when KeepTargets is on and every 0.2 s when it is
		// off. With a target and a flagged rescan, it runs at most every 0.5 s.
		if ((Time.time > this._lastCheckForDetecting + (this._fieldOfView.KeepTargets ? 0f : 0.2f) && this.AttackingPlayer == null) || (Time.time > this._lastCheckForDetecting + 0.5 && this.AttackingPlayer != null && needCheckEnemy))
		{
			List<Transform> transformsInRadius = new List<Transform>();
			Collider[] collidersInRadius = new Collider[0];
			if (this._fieldOfView.KeepTargets)
			{
				transformsInRadius = this._fieldOfView.TargetList;
			}
			else
			{
				collidersInRadius = Physics.OverlapSphere(base.transform.position, this.AttackRange, this.KillMask);
			}
			GameObject closestEnemy = null;
			List<Transform> targets = new List<Transform>();
			for (int i = 0; i < (this._fieldOfView.KeepTargets ? transformsInRadius.Count : collidersInRadius.Length); i++)
			{
				Transform colliderTransform = this._fieldOfView.KeepTargets ? transformsInRadius[i] : collidersInRadius[i].transform;
				if (colliderTransform)
				{
					bool isTarget = false;
					// A TowerShower counts when the Tower under its parent is on the other team
					// and not destroyed. Any other object needs an enemy PlayerCharacteristics and
					// a Controller that is not dead.
					if (colliderTransform.name == "TowerShower")
					{
						Tower tower = colliderTransform.parent.GetComponentInChildren<Tower>();
						if (tower.IsSentinel != this.Characteristics.IsSentinel && !tower.IsDestroy)
						{
							isTarget = true;
						}
					}
					else
					{
						PlayerCharacteristics currentPlayerCharacteristic = colliderTransform.GetComponentInParent<PlayerCharacteristics>();
						Controller currentController = colliderTransform.GetComponentInParent<Controller>();
						if (currentPlayerCharacteristic != null && currentPlayerCharacteristic.IsSentinel != this.Characteristics.IsSentinel && !currentController.IsDie)
						{
							isTarget = true;
						}
					}
					if (isTarget)
					{
						targets.Add(colliderTransform);
					}
				}
			}
			if (targets.Any<Transform>())
			{
				// Candidates come sorted by distance. Physics-scanned ones also need a clear ray,
				// cast from 2 units up, as far as them.
				List<Transform> enemies = Calc.FindClosestTargetAndOrder(base.transform.position, targets);
				using (List<Transform>.Enumerator enumerator = enemies.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Transform target = enumerator.Current;
						if (!this._fieldOfView.KeepTargets)
						{
							Vector3 direction = (target.transform.position - base.transform.position).normalized;
							if (!Physics.Raycast(base.transform.position + Vector3.up * 2f, direction, Calc.GetDistance(base.transform.position, target.transform.position), this.ObstacleMask))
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
			}
			if (closestEnemy != null)
			{
				this.AttackingPlayer = closestEnemy;
				this._lastHitCharacteristics = this._controller.LastEnemyHitCharacteristics;
				this._lastEnemyDistance = Calc.GetSqrDistLinear(base.transform.position, this.AttackingPlayer.transform.position);
				this.TargetController = closestEnemy.GetComponentInParent<Controller>();
				this._movingCloseToEnemy = true;
			}
			else if (this._currentFinishingPosition == 0)
			{
				// The creep walks to the first finish point. Once it is within squared distance 20
				// of it, the state moves on so that later scans send it to the second point.
				this._controller.Move(this._positionOfFinishing1);
				if (Calc.GetSqrDistLinear(base.transform.position, this._positionOfFinishing1) <= 20f)
				{
					this._currentFinishingPosition++;
				}
			}
			else if (this._currentFinishingPosition == 1)
			{
				this._controller.Move(this._positionOfFinishing2);
			}
			this._lastCheckForDetecting = Time.time;
		}
		if (this.AttackingPlayer != null)
		{
			// The target is dropped if its controller is dead, or if it is a TowerShower with no
			// controller whose tower is destroyed.
			if ((this.TargetController != null && this.TargetController.IsDie) || (this.TargetController == null && this.AttackingPlayer.name == "TowerShower" && this.AttackingPlayer.transform.parent.GetComponentInChildren<Tower>().IsDestroy))
			{
				this.AttackingPlayer = null;
				this.TargetController = null;
				return;
			}
			Vector3 directionToTarget = (this.AttackingPlayer.transform.position - base.transform.position).normalized;
			float distToEnemy = Calc.GetDistance(base.transform.position, this.AttackingPlayer.transform.position);
			// One unit of slack past AttackRange is allowed before the target is dropped.
			if (distToEnemy > this.AttackRange + 1f)
			{
				this.AttackingPlayer = null;
				return;
			}
			if (!Physics.Raycast(base.transform.position + Vector3.up * 2f, directionToTarget, distToEnemy, this.ObstacleMask))
			{
				// The move order to the target is given only once after the target is picked,
				// because _movingCloseToEnemy is cleared right after. A blocked line of sight
				// drops the target.
				if (this._movingCloseToEnemy)
				{
					this._controller.Move(this.AttackingPlayer.transform, true, false);
				}
				this._movingCloseToEnemy = false;
			}
			else
			{
				this.AttackingPlayer = null;
				this.TargetController = null;
			}
		}
		// With no target, a disabled agent is turned back on and the controller's obstacle, if
		// there is one, is hidden.
		if (this.AttackingPlayer == null && !this._controller.Agent.enabled)
		{
			if (this._controller.Obstacle)
			{
				this._controller.Obstacle.SetActive(false);
			}
			this._controller.Agent.enabled = true;
		}
	}

	public PlayerCharacteristics Characteristics;

	public GameObject AttackRangeObject;

	/// <summary>
	/// The radius of the physics scan and the base for the out-of-range check.
	/// </summary>
	public float AttackRange = 10f;

	public LayerMask ObstacleMask;

	public LayerMask KillMask;

	public GameObject AttackingPlayer;

	public Controller TargetController;

	private float _lastCheckForDetecting;

	private Transform _spawnFollowing;

	private Vector3 _positionOfFinishing1;

	private Vector3 _positionOfFinishing2;

	private Controller _controller;

	private PhotonView _photonViewObject;

	private bool _movingCloseToEnemy;

	private FieldOfView _fieldOfView;

	/// <summary>
	/// The largest squared distance to the current target seen since it was picked.
	/// </summary>
	private float _lastEnemyDistance;

	private PlayerCharacteristics _lastHitCharacteristics;

	private bool _masterClientOff;

	/// <summary>
	/// 0 while heading to the first finish point, 1 once the creep is past it.
	/// </summary>
	private int _currentFinishingPosition;

	private int _lineNumber;
}
