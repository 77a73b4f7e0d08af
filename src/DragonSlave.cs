
/*
 * Runs the dragon skill for a player or a bot. StartDragonSlave arms it, and the next FixedUpdate
 * on the owning client then spends mana, aims, stuns the caster and plays Skill01. With a touch
 * camera, that FixedUpdate waits for a fresh tap first. At 45% of the animation the hero's skill
 * effect is switched on and given this component, and its DragonEnemyFinder flies and deals
 * DragonDamage. StopSkill ends the skill when the animation is over, or on death or reconnect.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DragonSlave : MonoBehaviour
{
	/// <summary>
	/// Скиллом воспользовался бот или нет.
	/// </summary>
	public bool BotSkill;
	
	public int StartManaCost = 100;

	public float TimeForEndingAnimation;

	public SkillPicker SkillPickerScript;

	public Button SkillButton;

	public float CoolDown;

	/// <summary>
	/// Урон скила.
	/// </summary>
	public double DragonDamage;

	public float DragonRange;

	/// <summary>
	/// Скил выбран и ожидает применения.
	/// </summary>
    public bool IsDragonActive;

    private Controller _playerController;

	private PlayerCharacteristics _playerCharacteristics;

	/// <summary>
	/// Camera move script. Used for touch.
	/// </summary>
	private TouchCameraMove _mainCameraMove;

	/// <summary>
	/// Last hash number.
	/// </summary>
	private ulong _lastMoveHash;

	/// <summary>
	/// Скил запущен.
	/// </summary>
	private bool _isDragonStarted;

	/// <summary>
	/// Точка цели скила.
	/// </summary>
	private Vector3 _dragonPositionTarget;

	private float _startAnimationTime;

	private PhotonView _photonViewObject;
	
	private GameObject _dragonEffect;

	private FierySoul _fierySoul;
	
	/// <summary>
	/// Установка точки цели.
	/// </summary>
	public void SetTargetPosition(Vector3 positionTarget)
	{
		_dragonPositionTarget = positionTarget;
	}
	
	/// <summary>
	/// Установка настроек.
	/// </summary>
	private void SetDefs()
	{
		_fierySoul = GetComponent<FierySoul>();
		
		if (BotSkill)
		{
			// Bots take their controller from their own hierarchy and have no camera, so their
			// target must come from SetTargetPosition.
			_playerController = GetComponentInParent<Controller>();
			_playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
			_photonViewObject = _playerController.PhotonViewObject;
			return;
		}
		
		// Without a main player yet, the references stay null and FixedUpdate calls this again on
		// its next step.
		if (Picker.MainPlayer == null)
			return;		

		_playerController = Picker.MainController;
		_playerCharacteristics = Picker.MainCharacteristics;
		_photonViewObject = Picker.MainPlayer.GetComponentInParent<PhotonView>();
		
		_mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
	}
	
	public bool CanUse()
	{
		if (_playerCharacteristics == null)
			return false;
		
		// Skill01Level -1 blocks use. The cost is StartManaCost plus 15 per level, so with the
		// default 100, level 2 needs 130 mana.
		return _playerCharacteristics.Model.Skill01Level != -1 && 
		       (_playerCharacteristics.Model.ManaCurrent - (StartManaCost + 15 * _playerCharacteristics.Model.Skill01Level) >= 0);
	}

	private void FixedUpdate()
	{
		if (_playerController == null)
		{
			SetDefs();
			
			if (_playerController == null)
				return;
		}

		if (!_photonViewObject.isMine)
			return;

		// On death or while reconnecting, the skill is cancelled and the component disabled.
		// Clearing the controller makes SetDefs run again if the component is re-enabled.
		if (_playerController.IsDie ||
		    SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
		{
			StopSkill();
			_playerController = null;
			_photonViewObject = null;
			enabled = false;

			return;
		}
		
		if (_dragonEffect == null && _playerController != null)
		{
			var hero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
			if (hero != null)
			{
				_dragonEffect = hero.GetComponent<MainElements>().SpecialElementForSkill;
			}
		}
		
		if (IsDragonActive && !_isDragonStarted)
		{
			if (_mainCameraMove && !_mainCameraMove.SkipMove)
			{
				_mainCameraMove.SkipMove = IsDragonActive;
			}

			// With a touch camera, the skill fires only once ClickedStamp differs from the value
			// stored by StartDragonSlave, that is on the tap that picks the target. Without a
			// camera it fires at once.
			if (!_mainCameraMove || !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
			{
				// Списание маны.
				_playerCharacteristics.Model.ManaCurrent -= (StartManaCost + 15 * _playerCharacteristics.Model.Skill01Level);
				CoolDown = 8f;
				if (SkillPickerScript)
				{
					SkillPickerScript.CoolDownForSkill(0, CoolDown);
				}

				if (_mainCameraMove)
				{
					_dragonPositionTarget = HitRay();
				}

				_isDragonStarted = true;

				DragonRange = _playerController.Characteristics.Model.Skill01Level;

				_playerController.IsStunned = true;
				
				_playerController.transform.LookAt(
					new Vector3(_dragonPositionTarget.x, _playerController.transform.position.y, _dragonPositionTarget.z));

				
				_playerController.Skill = (int) AnimatorClass.Animations.Skill01;
				
				DragonRange = 1000f;
				// At level 2 this is 85 + 150 = 235.
				DragonDamage = 85 + (_playerCharacteristics.Model.Skill01Level*75);
				_playerController.AnimatorSpeed = 1;

				_startAnimationTime = Time.time;

				// Length of the Skill01 clip; both the effect's start and the skill's end are
				// timed from it.
				TimeForEndingAnimation =
					_playerController.gameObject.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController
						.animationClips.First(x => x.name == "Skill01").length;
			}
		}

		if (_isDragonStarted)
		{
			// At 45% of the animation the effect is shown and passed this script, once: it stays on
			// until its flight ends.
			if (Time.time >= _startAnimationTime + TimeForEndingAnimation * 0.45 && _dragonEffect != null && !_dragonEffect.activeSelf)
			{
				_dragonEffect.SetActive(true);
				_photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", true);

				var enemyFinder = _dragonEffect.GetComponentInChildren<DragonEnemyFinder>();
				enemyFinder.DragonScript = this;
			}

			// Ends the skill when the full animation length has passed since the start.
			if (Time.time >= _startAnimationTime + TimeForEndingAnimation)
			{
				StopSkill();
			}
		}
	}


	private void Update()
	{	
		if (_playerCharacteristics == null || BotSkill)
			return;
     
        // Only the local player's button is updated; it is usable when the cooldown allows it and
        // CanUse holds.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(0) && CanUse();
	}

	public void StopSkill()
	{
		// Skill is reset and the caster unstunned only when Skill is not -1.
		if (_playerController.Skill != -1)
		{
			_playerController.Skill = 0;
			_playerController.IsStunned = false;
		}
		_dragonPositionTarget = Vector3.zero;
		_isDragonStarted = false;
		IsDragonActive = false;
		
		if (_mainCameraMove)
		{
			_mainCameraMove.SkipMove = false;
		}
		
		if (SkillPickerScript)
		{
			SkillPickerScript.SkillsActive[0] = false;
		}
	}

	/// <summary>
	/// Применение скила.
	/// </summary>
	public void StartDragonSlave(bool isAutoDisable)
	{
		// Toggles, so a second press cancels the armed skill before it fires. Storing ClickedStamp
		// lets FixedUpdate wait for the next tap.
		IsDragonActive = !IsDragonActive;	
		
		if (_mainCameraMove)
		{
			_mainCameraMove.SkipMove = IsDragonActive;
			_lastMoveHash = _mainCameraMove.ClickedStamp;
		}

		if (SkillPickerScript)
		{
			SkillPickerScript.SkillsActive[0] = IsDragonActive;
		}
		
		if (!IsDragonActive && _mainCameraMove)
		{
			_mainCameraMove.SkipMove = false; 
		}
	}
	
	private Vector3 HitRay()
	{
		var ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, Mathf.Infinity))
		{
			return hit.point;
		}

		// On a miss the target is the world origin, so the caster turns toward it.
		return Vector3.zero;
	}
}
