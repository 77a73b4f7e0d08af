/*
 * A targeted channel skill for the main player. StartUlt toggles arming, which pauses attacks and
 * camera moves. FixedUpdate then waits for a new tap stamp and raycasts from the last touch to
 * pick a target, walking toward it while it is out of range. In range, it spends mana, starts the
 * cooldown, stuns caster and target, and sends a damage RPC once per second until the duration
 * ends. StopSkill resets everything and drops the player references so SetDefs reloads them on the
 * next tick. Update gates the button on cooldown, level and mana.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dismember : MonoBehaviour
{
  public SkillPicker SkillPickerScript;
  public Button SkillButton;

  public float CoolDown;
  public double UltDamage;

  public int StartManaCost = 100;
  /// <summary>
  /// 15 * 30 = 450, so the reach checked in FixedUpdate is 450 / 60 = 7.5 units.
  /// </summary>
  public double UltRange = 15.0 * 30.0;

  public bool IsUltActive;

  private Controller _playerController;
  private PlayerCharacteristics _playerCharacteristics;
  private TouchCameraMove _mainCameraMove;

  private ulong _lastMoveHash;
  private bool _isUltStarted;
  private GameObject _catchedEnemy;
  private Controller _enemyController;
  private PlayerCharacteristics _enemyCharacteristics;
  private float _startTimeForUlting;
  private float _maxTimeUsing;
  private float _lastHitTime;

  private void SetDefs()
  {
    if (Picker.MainPlayer == null) return;
    _playerController = Picker.MainController;
    _playerCharacteristics = Picker.MainCharacteristics;
    _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
  }

  private void FixedUpdate()
  {
    if (_playerController == null)
    {
      SetDefs();
      if (_playerController == null) return;
    }

    if (_playerController.IsDie || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
    {
      StopSkill();
      _playerController = null;
      enabled = false;
    }

    // Once a target is held, any newer tap cancels the skill, including a tap made while walking
    // toward the target.
    if (_catchedEnemy != null && !(_mainCameraMove.ClickedStamp).Equals(_lastMoveHash))
    {
      StopSkill();
      _mainCameraMove.ClickedStamp = 0L;
      return;
    }
    if (IsUltActive && !_isUltStarted)
    {
      if (!_mainCameraMove.SkipMove)
        _mainCameraMove.SkipMove = IsUltActive;
      // Runs on a new tap, or on every tick once a target is stored, so the distance is checked
      // again as the caster approaches.
      if (!(_mainCameraMove.ClickedStamp).Equals(_lastMoveHash) || _enemyCharacteristics != null)
      {
        if (_enemyCharacteristics == null)
          _catchedEnemy = _mainCameraMove.GetRayToTarget(_mainCameraMove.LastTouchPosition);
        // A tap that hits nothing ends the skill. StopSkill clears the player controller, so the
        // checks below fall through.
        if (_catchedEnemy == null)
          StopSkill();
        if (_catchedEnemy || _enemyCharacteristics != null)
        {
          // Records the tap as consumed so the cancel check above does not fire on it.
          _lastMoveHash = _mainCameraMove.ClickedStamp;
          if (_enemyCharacteristics == null)
            _enemyCharacteristics = _catchedEnemy.gameObject.GetComponentInParent<PlayerCharacteristics>();
          // Allies and non-character hits are dropped as targets and leave the skill armed; it waits for another tap.
          if (_enemyCharacteristics == null || _enemyCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel)
          {
            _catchedEnemy = null;
            _enemyCharacteristics = null;
            return;
          }
          var maxTransferDist = UltRange / 60.0;
          // Squared distances are compared: 7.5 * 7.5 = 56.25, so a target 8 units away (64) makes
          // the caster move instead.
          if (Calc.GetSqrDistLinear(_playerController.transform.position, _enemyCharacteristics.transform.position) > maxTransferDist * maxTransferDist)
          {
            _playerController.Move(_catchedEnemy.transform, true);
          }
          else
          {
            // Cost by level: 100 at level 0, 130 at level 1, 170 at level 2. Update uses the same
            // table to enable the button.
            if (_playerCharacteristics.Model.UltimateLevel == 0)
              _playerCharacteristics.Model.ManaCurrent -= StartManaCost;
            else if(_playerCharacteristics.Model.UltimateLevel == 1)
              _playerCharacteristics.Model.ManaCurrent -= StartManaCost + 30;
            else if(_playerCharacteristics.Model.UltimateLevel == 2)
              _playerCharacteristics.Model.ManaCurrent -= StartManaCost + 70;

            // 30 seconds at level 0, 25 at level 1, 20 at level 2. Index 3 matches SkillsActive[3]
            // and the cooldown query in Update.
            CoolDown = 30 - _playerCharacteristics.Model.UltimateLevel * 5;
            SkillPickerScript.CoolDownForSkill(3, CoolDown);
            _playerController.IsStunned = true;
            _playerController.transform.LookAt(new Vector3(_enemyCharacteristics.transform.position.x,
              _playerController.transform.position.y, _enemyCharacteristics.transform.position.z));
            // -1 marks the ultimate as running. Hook.StopSkill checks for it and leaves the stun
            // and Skill in place while it is set.
            _playerController.Skill = -1;
            _playerController.PlayerAudio.PlaySound("UltSkill");
            // 60 per tick at level 0, 90 at level 1, 120 at level 2.
            UltDamage = 30 + (_playerCharacteristics.Model.UltimateLevel + 1) * 30;
            _enemyController = _enemyCharacteristics.GetComponent<Controller>();
            _enemyController.PhotonViewObject.RPC("SetStunToEnemy", PhotonTargets.All, true);
            _startTimeForUlting = Time.time;
            _lastHitTime -= Time.time - 1;
            // Six seconds against creeps, three otherwise, which gives up to six or three
            // one-second damage ticks.
            _maxTimeUsing = _enemyCharacteristics.IsCreep ? 2 * 3.0f : 1 * 3.0f;
            _isUltStarted = true;
          }
        }
      }
    }
    if (_isUltStarted)
    {
      if (_enemyController != null && _enemyController.IsDie)
      {
        StopSkill();
        return;
      }
      if (Time.time >= (_startTimeForUlting + _maxTimeUsing))
      {
        StopSkill();
      }
      else if (Time.time >= (_lastHitTime + 1))
      {
        // Sends the target's view id, the damage and the caster's view id to all clients,
        // buffered.
        var enemyView = _enemyController.GetComponentInParent<PhotonView>();
        enemyView.RPC("SyncDamage", PhotonTargets.AllBuffered, enemyView.viewID, UltDamage, _playerCharacteristics.GetComponentInParent<PhotonView>().viewID);
        _lastHitTime = Time.time;
      }
    }
  }

  private void StopSkill()
  {
    if (_playerController.Skill == -1)
      _playerController.Skill = 0;
    _playerController.IsStunned = false;
    // Lifts the target's stun on every client only when a target was actually stunned.
    if (_enemyController)
      _enemyController.PhotonViewObject.RPC("SetStunToEnemy", PhotonTargets.All, false);
    _isUltStarted = false;
    IsUltActive = false;
    _enemyCharacteristics = null;
    _enemyController = null;
    // Clearing these makes FixedUpdate call SetDefs again and makes Update skip the button until
    // then.
    _playerCharacteristics = null;
    _playerController.IsAttackPaused = false;
    _playerController = null;
    _catchedEnemy = null;
    _mainCameraMove.SkipMove = false;
    SkillPickerScript.SkillsActive[3] = false;
  }

  private void Update()
  {
    if(_playerCharacteristics == null) return;
    // Example: at level 1 with 120 mana, 120 - 130 < 0, so the button is off. Level -1 means the
    // skill is not learned.
    SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(3) &&
                               _playerCharacteristics.Model.UltimateLevel != -1 &&
                               !((_playerCharacteristics.Model.UltimateLevel == 0 &&
                                  _playerCharacteristics.Model.ManaCurrent - StartManaCost < 0) ||
                                 (_playerCharacteristics.Model.UltimateLevel == 1 &&
                                  _playerCharacteristics.Model.ManaCurrent - (StartManaCost + 30) < 0) ||
                                 (_playerCharacteristics.Model.UltimateLevel == 2 &&
                                  _playerCharacteristics.Model.ManaCurrent - (StartManaCost + 70) < 0));

  }

  public void StartUlt(bool isAutoDisable)
  {
    IsUltActive = !IsUltActive;
    _mainCameraMove.SkipMove = IsUltActive;
    // Stores the current stamp so the tap that pressed the button is not taken as a target.
    _lastMoveHash = _mainCameraMove.ClickedStamp;
    _playerController.IsAttackPaused = IsUltActive;
    SkillPickerScript.SkillsActive[3] = IsUltActive;
    if (!IsUltActive)
    {
      _mainCameraMove.SkipMove = false;
    }
  }
}
