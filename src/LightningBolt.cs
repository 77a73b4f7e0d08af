/*
 * Runs a targeted lightning bolt for the owning player or a bot. While the skill is armed, a click
 * picks an enemy unit or a ground point; the caster walks within range, pays mana and plays the
 * Skill02 animation. 35% of the way through, the bolt deals damage and sends its target to the
 * other clients. A ground point is turned into the closest valid enemy within 7 units when one
 * exists. FixedUpdate holds the logic as a state machine over IsBoltActive (armed) and
 * _isBoltStarted (casting); StartLightningBolt toggles arming and StopSkill ends the cast.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class LightningBolt : MonoBehaviour
{
    public int StartManaCost = 90;
    public bool BotSkill;
    public Action StaticFieldAction;
    public LayerMask TargetMask;
    public float TimeForEndingAnimation;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;
    public float CoolDown;
    public float BoltRange;
    public bool IsBoltActive;
    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    private TouchCameraMove _mainCameraMove;
    /// <summary>
    /// ClickedStamp value already handled; a different value on the camera means a new click.
    /// </summary>
    private ulong _lastMoveHash;
    private bool _isBoltStarted;
    private GameObject _catchedEnemy;
    private PlayerCharacteristics _enemyCharacteristics;
    /// <summary>
    /// Ground point of the cast. Vector3.zero means none, which is also what HitRay returns on a
    /// miss.
    /// </summary>
    private Vector3 _boltPositionTarget;
    /// <summary>
    /// View id of the struck enemy, sent with the point so other clients can place the effect.
    /// </summary>
    private int _enemyTargetId;
    private Controller _enemyController;
    /// <summary>
    /// -1 means no saved animator speed, so StopSkill leaves the speed as it is.
    /// </summary>
    private float _lastAnimatorSpeed = -1;
    private float _startAnimationTime;
    private PhotonView _photonViewObject;
    private GameObject _boltEffect;
    private bool _isStartedEffect;

    public void SetCatchedEnemy(GameObject enemyObject)
    {
        _catchedEnemy = enemyObject;
    }

    /// <summary>
    /// Takes the caster from parent components for a bot, or from the Picker statics for the
    /// player. A null controller makes FixedUpdate retry on the next tick.
    /// </summary>
    private void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            _photonViewObject = _playerController.PhotonViewObject;
            return;
        }
        if (Picker.MainPlayer == null)
        {
            return;
        }
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        _photonViewObject = Picker.MainPlayer.GetComponentInParent<PhotonView>();
        _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
    }

    private void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();
            if (_playerController == null)
                return;
        }
        // Only the client owning the caster's view runs the skill; the others only receive its
        // RPCs.
        if (!_photonViewObject.isMine)
            return;
        if (SkillPickerScript)
        {
            // Death or a pending reconnect cancels the skill if it is armed or casting.
            if (_playerController.IsDie || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
            {
                if (IsBoltActive || _isBoltStarted)
                {
                    StopSkill();
                    _mainCameraMove.ClickedStamp = 0;
                    return;
                }
            }
        }
        if (_boltEffect == null && _playerController != null)
        {
            GameObject pickedHeroInController = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHeroInController != null)
                _boltEffect = pickedHeroInController.GetComponent<MainElements>().SpecialElementForSkill2;
        }
        if (_mainCameraMove)
        {
            // && binds tighter than ||: a new click while a point or unit is held cancels the
            // skill.
            if (_boltPositionTarget != Vector3.zero && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash) ||
                _catchedEnemy != null && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
            {
                StopSkill();
                _mainCameraMove.ClickedStamp = 0;
                return;
            }
        }

        if (IsBoltActive && !_isBoltStarted)
        {
            if (_mainCameraMove)
            {
                if (!_mainCameraMove.SkipMove)
                {
                    _mainCameraMove.SkipMove = IsBoltActive;
                }
            }
            // Entered on a new click, always for bots (they have no camera), or when a point or
            // unit from an earlier tick is kept while walking.
            if (!_mainCameraMove || !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash) || _boltPositionTarget!=Vector3.zero || _enemyCharacteristics != null)
            {
                if (_mainCameraMove && _boltPositionTarget == Vector3.zero)
                {
                    // The same click yields a ground point and, if one is under the touch, a unit.
                    _boltPositionTarget = HitRay();
                    _catchedEnemy = _mainCameraMove.GetRayToTarget(_mainCameraMove.LastTouchPosition);
                    _lastMoveHash = _mainCameraMove.ClickedStamp;
                    // A tap that hits nothing leaves the bolt waiting for another.
                    if (_boltPositionTarget == Vector3.zero && _catchedEnemy == null)
                        return;
                }
              
                if (_catchedEnemy != null || _enemyCharacteristics != null)
                {
                    if (_mainCameraMove)
                        _lastMoveHash = _mainCameraMove.ClickedStamp;
                    if (_catchedEnemy != null && _enemyCharacteristics == null)
                    {
                        _enemyCharacteristics = _catchedEnemy.gameObject.GetComponentInParent<PlayerCharacteristics>();
                        _enemyController = _enemyCharacteristics ? _enemyCharacteristics.GetComponent<Controller>() : null;
                    }
                    // An ally or a non-character drops the unit, but the ground point from the
                    // click stays, so the cast falls back to that point.
                    if (_enemyCharacteristics == null || (_enemyCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel))
                    {
                        _enemyController = null;
                        _enemyCharacteristics = null;
                        _catchedEnemy = null;
                    }
                }
                // Range grows 50 per level and is divided by 45 to get world units: level 0 gives
                // about 15.6 units (squared about 242), and level 2 about 17.8.
                BoltRange = 700 + _playerCharacteristics.Model.Skill02Level * 50;
                float dist = BoltRange / 45f;
                // Out of range, the caster walks toward the point or the unit and retries next
                // tick with the kept target.
                if (_catchedEnemy == null)
                {
                    if (Calc.GetSqrDistLinear(_playerController.transform.position, _boltPositionTarget) > dist * dist)
                    {
                        _playerController.Move(_boltPositionTarget);
                        return;
                    }
                }
                else if (Calc.GetSqrDistLinear(_playerController.transform.position, _catchedEnemy.transform.position) > dist * dist)
                {
                    _playerController.Move(_catchedEnemy.transform);
                    return;
                }
                if (_catchedEnemy == null)
                {
                    // Within 7 units of the point, keeps living enemy-team units with a
                    // Controller, skipping colliders named "TowerShower" and creeps that are not
                    // bots.
                    var objectAround = Physics.OverlapSphere(_boltPositionTarget, 7.0f, TargetMask);
                    List<Transform> possibleTargets = new List<Transform>();
                    foreach (var col in objectAround)
                    {
                        if (col.name == "TowerShower")
                            continue;
                        Controller colController = col.GetComponentInParent<Controller>();
                        if (colController == null)
                            continue;
                        if (colController.Characteristics.IsSentinel != _playerController.Characteristics.IsSentinel && !colController.IsDie)
                        {
                            if(!colController.Characteristics.IsCreep || colController.Characteristics.IsBot)
                                possibleTargets.Add(colController.transform);
                        }
                    }
                    if (possibleTargets.Any())
                    {
                        var orderedTargets = Calc.FindClosestTargetAndOrder(_boltPositionTarget, possibleTargets);
                        _enemyController = orderedTargets[0].GetComponent<Controller>();
                        _enemyTargetId = _enemyController.PhotonViewObject.viewID;
                        // Zeroing the point marks the cast as aimed at a unit, which BoltEffect
                        // turns into a position above it.
                        _boltPositionTarget = Vector3.zero;
                    }
                }
                else
                {
                    // A unit cast sends the clicked unit's id together with a zero point.
                    if (_enemyController != null)
                    {
                        _enemyTargetId = _enemyController.PhotonViewObject.viewID;
                    }
                    _boltPositionTarget = Vector3.zero;
                }
                if (StaticFieldAction != null)
                    StaticFieldAction();
                // The cost is StartManaCost plus 15 per level; with the default 90, level 2 costs
                // 120, the same sum CanUse checks.
                _playerCharacteristics.Model.ManaCurrent -= StartManaCost + _playerCharacteristics.Model.Skill02Level * 15;
                CoolDown = 6f;
                if (SkillPickerScript)
                {
                    SkillPickerScript.CoolDownForSkill(1,CoolDown);
                }
                _isBoltStarted = true;
      
                // The caster stays locked until StopSkill.
                _playerController.IsStunned = true;
                if (_catchedEnemy != null)
                {
                    // A clicked unit is faced at its full position, height included.
                    _playerController.transform.LookAt(_catchedEnemy.transform.position);
                }
                else
                {
                    // A ground cast that found an enemy has zeroed the point, so it faces that enemy.
                    var lookPoint = _enemyController != null ? _enemyController.transform.position : _boltPositionTarget;
                    _playerController.transform.LookAt(new Vector3(lookPoint.x, _playerController.transform.position.y, lookPoint.z));
                }
                _playerController.Skill = 2;
                _startAnimationTime = Time.time;
                var animationClip = _playerController.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips.First(x => x.name == "Skill02");
                // Cast length scales with the animator speed: a 1.2 s clip at speed 1.5 lasts 0.8
                // s.
                TimeForEndingAnimation = animationClip.length / _playerController.AnimatorSpeed;
            }
        }
        if (_isBoltStarted)
        {
            // The strike fires once, at 35% of the cast (0.28 s into a 0.8 s cast);
            // _isStartedEffect keeps it from firing again.
            if (Time.time > _startAnimationTime + TimeForEndingAnimation * 0.35 && _boltEffect!=null && !_boltEffect.activeSelf && !_isStartedEffect)
            {
                _isStartedEffect = true;
                _boltEffect.SetActive(true);
                _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", true);
             
                if (_enemyController != null)
                {
                    // Damage is 125 + 75 per level, so level 2 deals 275. A ground cast that found
                    // no enemy deals none.
                    double damage = 125d + _playerCharacteristics.Model.Skill02Level * 75;
                    _enemyController.PhotonViewObject.RPC("SyncDamage", PhotonTargets.AllBuffered, _enemyController.PhotonViewObject.viewID, damage,_playerController.PhotonViewObject.viewID);
                }
                // Sends the point and the enemy id, the pair BoltEffect reads on each client.
                _photonViewObject.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, _boltPositionTarget,_enemyTargetId, null);
            }
            if (Time.time >= _startAnimationTime + TimeForEndingAnimation)
            {
                StopSkill();
            }
        }
    }

    private void Update()
    {
        if(_playerCharacteristics==null || BotSkill)
            return;
        
        // The slot 1 cooldown and CanUse both gate the button; bots have no button.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(1) && CanUse();
    }

    public bool CanUse()
    {
        if (_playerCharacteristics == null)
            return false;
        // Requires Skill02 to be learned and enough mana for StartManaCost plus 15 per level; with
        // the default 90, level 1 needs 105.
        return _playerCharacteristics.Model.Skill02Level != -1 &&
               !(_playerCharacteristics.Model.ManaCurrent - (StartManaCost + _playerCharacteristics.Model.Skill02Level*15) < 0);
    }

    /// <summary>
    /// Resets Skill unless it is -1 and restores a saved animator speed. It also clears the stun,
    /// the camera click-skip, the targets and the active flag.
    /// </summary>
    public void StopSkill()
    {
        if (_playerController.Skill != -1)
        {
            _playerController.Skill = 0;
        }
        if (_lastAnimatorSpeed > -1)
        {
            _playerController.AnimatorSpeed = _lastAnimatorSpeed;
        }
        _playerController.IsStunned = false;
        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }
        _isBoltStarted = false;
        IsBoltActive = false;
        _catchedEnemy = null;
        _enemyController = null;
        _enemyCharacteristics = null;
        _isStartedEffect = false;
        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[1] = false;
        }
        _boltPositionTarget = Vector3.zero;
    }

    /// <summary>
    /// Toggles arming; the stored stamp means only a later click chooses the target.
    /// </summary>
    public void StartLightningBolt(bool isAutoDisable)
    {
        IsBoltActive = !IsBoltActive;
        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = IsBoltActive;
            _lastMoveHash = _mainCameraMove.ClickedStamp;
        }
        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[1] = IsBoltActive;
        }
        if (!IsBoltActive && _mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }
    }

    /// <summary>
    /// Casts a ray from the camera through the last touch and returns the hit point, or
    /// Vector3.zero when nothing is hit.
    /// </summary>
    private Vector3 HitRay()
    {
        var ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
        if (Physics.Raycast(ray, out var hit, Mathf.Infinity))
        {
            return hit.point;
        }
        return Vector3.zero;
    }
}
