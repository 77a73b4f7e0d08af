/*
 * Runs a chained lightning skill for the local player or a bot. While the skill is armed, a click
 * picks an enemy; the caster walks into range, pays mana and plays the Skill01 animation, and a
 * quarter of the way through it damage starts hopping from enemy to enemy. FixedUpdate drives this
 * as a state machine over IsArcActive (armed), _isArcStarted (casting) and _isJumping (chain
 * running). StartArcLightning arms or disarms the skill, StopSkill ends the cast, and StopJumping
 * ends the chain separately, so hops can outlast the animation. Damage and each hop reach the
 * other clients through Photon RPCs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ArcLightning : MonoBehaviour
{
    public int StartManaCost = 80;
    public LayerMask TargetMask;
    public Action StaticFieldAction;
    public bool BotSkill;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;
    public bool IsArcActive;
    public PhotonView PlayerPhotonView;
    /// <summary>
    /// Unit picked by the click or given by SetCatchedEnemy; FixedUpdate checks its team and range
    /// before casting.
    /// </summary>
    private GameObject _catchedEnemy;
    private Controller _enemyController;
    /// <summary>
    /// Unit the next hop will strike. It is null from the moment a hop fires until a new target is
    /// found, and a null here ends the chain.
    /// </summary>
    private Controller _nextEnemyController;
    private PlayerCharacteristics _enemyCharacteristics;
    private TouchCameraMove _mainCameraMove;
    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    private bool _isArcStarted;
    private GameObject _arcEffect;

    private float _startedTime;
    private float _timeForEndingAnimation;
    /// <summary>
    /// ClickedStamp value already handled; a different stamp on the camera means the player has
    /// clicked again.
    /// </summary>
    private ulong _lastMoveHash;
    private bool _isSyncedTimeData;
    private bool _isJumping;
    private float _lastJumpingTime;
    private int _totalJumpsMade;
    /// <summary>
    /// Units already struck in the current chain, the first target included, so no unit is hit
    /// twice; StopJumping clears it.
    /// </summary>
    public List<GameObject> ArcPoints; 

    public void SetCatchedEnemy(GameObject enemyObject)
    {
        _catchedEnemy = enemyObject;
    }

    /// <summary>
    /// A bot takes the Controller and characteristics from its parents, and the human player uses
    /// the Picker statics plus the camera's touch handler. While the main player does not exist
    /// yet, _playerController stays null and FixedUpdate retries on the next tick.
    /// </summary>
    private void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            PlayerPhotonView = _playerController.PhotonViewObject;
            return;
        }
        if (Picker.MainPlayer == null)
        {
            return;
        }
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
        _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
    }

    /// <summary>
    /// True when Skill01 is learned (level not -1) and current mana covers StartManaCost; with the
    /// default 80, 80 mana is enough and 79 is not.
    /// </summary>
    public bool CanUse()
    {
        if(_playerCharacteristics==null)
            return false;
        return _playerCharacteristics.Model.Skill01Level != -1 && !(_playerCharacteristics.Model.ManaCurrent - StartManaCost < 0);
    }
    private void Update()
    {
        if(_playerCharacteristics==null || BotSkill)
            return;
        
        // The button is clickable only while the slot 0 cooldown check passes and CanUse holds;
        // bots have no button.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(0) && CanUse();
    }
    public void FixedUpdate()
    {
        // StopSkill nulls the caster references, so this also re-resolves them on the tick after
        // each cast.
        if (_playerController == null)
        {
            SetDefs();
            if (_playerController == null)
                return;
        }
        // Death or a pending reconnect tears down both the chain and the cast and switches this
        // component off.
        if(_playerController.IsDie || (SkillPickerScript &&SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting))
        {
            StopJumping();
            StopSkill();
            PlayerPhotonView = null;
            enabled = false;
        }
        if (_arcEffect == null && _playerController!=null)
        {
            GameObject pickedHeroInController = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHeroInController != null)
                _arcEffect = pickedHeroInController.GetComponent<MainElements>().SpecialElementForSkill;
        }
        // A new click while a target is held cancels the skill; resetting the stamp to 0 keeps
        // that click from being read again as a new target.
        if (_mainCameraMove &&  _catchedEnemy!=null && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
        {
            StopSkill();
            _mainCameraMove.ClickedStamp = 0;
            return;
        }
        if (IsArcActive && !_isArcStarted && _playerController!=null)
        {
            if (_mainCameraMove)
            {
                if (!_mainCameraMove.SkipMove)
                {
                    // While the skill is armed, the camera skips its own click-to-move, so the
                    // targeting click does not also move the hero.
                    _mainCameraMove.SkipMove = IsArcActive;
                }
            }
            // Entered on a new click, always for bots (they have no camera), or when a target kept
            // from an earlier tick is still being walked to.
            if (!_mainCameraMove || !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash) || _enemyCharacteristics != null)
            {
                if (_mainCameraMove)
                {
                    // A kept target skips the raycast, so walking into range does not pick again
                    // under the old touch position.
                    if (_enemyCharacteristics == null)
                        _catchedEnemy = _mainCameraMove.GetRayToTarget(_mainCameraMove.LastTouchPosition);
                    // A click that finds no unit disarms the skill.
                    if (_catchedEnemy == null)
                        StopSkill();
                }
                if (_catchedEnemy != null || _enemyCharacteristics != null)
                {
                    if (_mainCameraMove)
                        _lastMoveHash = _mainCameraMove.ClickedStamp;
                    if (_catchedEnemy != null && _enemyCharacteristics==null)
                    {
                        _enemyCharacteristics = _catchedEnemy.GetComponentInParent<PlayerCharacteristics>();
                        _enemyController = _enemyCharacteristics ? _enemyCharacteristics.GetComponent<Controller>() : null;
                        _nextEnemyController = _enemyController;
                    }
                    // Allies and objects without characteristics are dropped as targets; the skill
                    // stays armed waiting for another click.
                    if (_enemyCharacteristics == null || (_enemyCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel))
                    {
                        _catchedEnemy = null;
                        _enemyCharacteristics = null;
                        _enemyController = null;
                        return;
                    }
                    const int arcRange = 14;
                    double dist2 = Calc.GetSqrDistLinear(_playerController.transform.position, _enemyCharacteristics.transform.position);
                    // Range is compared squared: arcRange 14 gives 196, so a target 15 units away
                    // (225) makes the caster walk toward it and retry next tick with the same
                    // target.
                    if (dist2>arcRange*arcRange)
                    {
                        _playerController.Move(_catchedEnemy.transform);
                        return;
                    }
                    if (StaticFieldAction != null)
                        StaticFieldAction();
                    // The cost is paid only here, once the target is valid and in range.
                    _playerCharacteristics.Model.ManaCurrent -= StartManaCost;
                    _isArcStarted = true;
                    // The first target is recorded so later hops skip it; _nextEnemyController
                    // already points at it, so the first hop strikes it.
                    ArcPoints.Add(_enemyController.gameObject);
                    _playerController.Skill = 1;
                    if (SkillPickerScript)
                        SkillPickerScript.CoolDownForSkill(0, 1.6f);
                    _startedTime = Time.time;
                    // The caster is locked for the animation until StopSkill releases it.
                    _playerController.IsStunned = true;
                    // Faces the target horizontally; keeping the caster's own height stops it from
                    // tilting.
                    _playerController.transform.LookAt(new Vector3(_enemyCharacteristics.transform.position.x, _playerController.transform.position.y,_enemyCharacteristics.transform.position.z));
                    _arcEffect.SetActive(true);
                    PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", true);

                    // The cast lasts as long as the "Skill01" clip on the caster's animator; LINQ
                    // First throws if no clip has that name.
                    _timeForEndingAnimation = _playerController.gameObject.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips.First(x => x.name == "Skill01")
                        .length;
                }
            }
        }
        if (_isArcStarted)
        {
            // Example: a 2 s clip starts the chain at 0.5 s and ends the cast at 2 s.
            if (Time.time >= _startedTime + _timeForEndingAnimation * 0.25f && !_isJumping)
            {
                _isJumping = true;
                _lastJumpingTime = Time.time;
            }
            if (Time.time >= _startedTime + _timeForEndingAnimation)
            {
                // StopSkill leaves the chain state untouched, so hops go on after the cast ends.
                StopSkill();
                return;
            }
        }
        if (_isJumping)
        {
            // Damage is 70 + 25 per level, so level 2 deals 120. Hops allowed are 5, 7 and 9 for
            // levels 0 to 2, and 15 from level 3.
            double damage = 70 + _playerCharacteristics.Model.Skill01Level * 25;
            int maxJumps = _playerCharacteristics.Model.Skill01Level < 3 ? 5 + (_playerCharacteristics.Model.Skill01Level * 2) : 15;
            if (_nextEnemyController && !_nextEnemyController.IsDie)
            {
                // && binds tighter than ||: the first hop fires at once, and later ones need 5/12
                // s (about 0.42 s) since the last hop and fewer than maxJumps hops so far.
                if (_totalJumpsMade == 0 || Time.time > _lastJumpingTime + 5f / 12f && _totalJumpsMade < maxJumps)
                {
                    Vector3 lastTargetPos = _nextEnemyController.transform.position;
                    _nextEnemyController.PhotonViewObject.RPC("SyncDamage", PhotonTargets.AllBuffered, _nextEnemyController.PhotonViewObject.viewID, damage, PlayerPhotonView.viewID);
                    _totalJumpsMade++;
                    _lastJumpingTime = Time.time;
                    // Broadcasts the struck unit's view id as one-time data, the int that
                    // ArcLightningJump reads to extend its line.
                    PlayerPhotonView.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, _nextEnemyController.PhotonViewObject.viewID, null);
                    _nextEnemyController = null;
                    // Looks for the next target within 8 units of the unit just struck: a living
                    // enemy-team unit with a Controller that is not already in ArcPoints.
                    // Colliders named "TowerShower" are ignored.
                    var objectAround = Physics.OverlapSphere(lastTargetPos, 8.0f, TargetMask);
                    List<Transform> possibleTargets = new List<Transform>();
                    foreach (var col in objectAround)
                    {
                        if (col.name == "TowerShower")
                            continue;
                        Controller colController = col.GetComponentInParent<Controller>();
                        if (colController == null)
                            continue;
                        if (ArcPoints.Contains(colController.gameObject))
                            continue;
                        if (colController.Characteristics.IsSentinel != _playerController.Characteristics.IsSentinel && !colController.IsDie)
                        {
                            possibleTargets.Add(colController.transform);
                        }
                    }
                    if (possibleTargets.Any())
                    {
                        // The first entry of the helper's ordering becomes the next target and is
                        // marked as used.
                        var orderedTargets = Calc.FindClosestTargetAndOrder(lastTargetPos, possibleTargets);
                        _nextEnemyController = orderedTargets[0].GetComponent<Controller>();
                        ArcPoints.Add(_nextEnemyController.gameObject);
                    }
                    // With no candidate, _nextEnemyController stays null, and the check below ends
                    // the chain on the next tick.
                    return;
                }
            }
            // Ends the chain when the next target has died, none was found, or the hop limit is
            // reached.
            if (_nextEnemyController && _nextEnemyController.IsDie || (_nextEnemyController == null || _totalJumpsMade >= maxJumps))
            {
                StopJumping();
            }
        }
    }

    /// <summary>
    /// Resets only the chain; the cast state is left to StopSkill.
    /// </summary>
    private void StopJumping()
    {
        _nextEnemyController = null;
        ArcPoints.Clear();
        _isJumping = false;
        _totalJumpsMade = 0;
    }
    /// <summary>
    /// Clears the stun, the attack pause, the camera click-skip and the target. Nulling the caster
    /// references makes FixedUpdate resolve them again.
    /// </summary>
    private void StopSkill()
    {
        _isArcStarted = false;
        IsArcActive = false;
        _playerController.Skill = 0;
        _playerController.IsStunned = false;
        _playerController.IsAttackPaused = false;
        _enemyCharacteristics = null;
        _enemyController = null;
        _playerCharacteristics = null;
        _playerController = null;
        _catchedEnemy = null;
        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }
        _isSyncedTimeData = false;
        if(SkillPickerScript)
            SkillPickerScript.SkillsActive[0] = false;
    }

    /// <summary>
    /// Stores the current stamp so that only a later click picks a target, and pauses normal
    /// attacks while the skill is armed.
    /// </summary>
    public void StartArcLightning(bool isAutoDisable)
    {
        IsArcActive = !IsArcActive;
        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = IsArcActive;
            _lastMoveHash = _mainCameraMove.ClickedStamp;
        }

        _playerController.IsAttackPaused = IsArcActive;
        if(SkillPickerScript)
            SkillPickerScript.SkillsActive[0] = IsArcActive;
        if (!IsArcActive && _mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }
    }
   
}
