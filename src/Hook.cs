/*
 * An aimed hook for the local player, run only on the owner's PhotonView. StartHook toggles
 * arming. FixedUpdate waits for a new tap that hits any collider, then spends mana, starts the
 * cooldown, turns and stuns the hero, and sets range and damage from Skill01Level. Partway into
 * the "Skill01" clip it swaps the held weapon for the flying duplicate and hands this script to
 * HookEnemyFinder. It then broadcasts start position, clip length and range. HookEnemyFinder calls
 * StopSkill when the hook returns, which restores the weapons and the player state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Hook : MonoBehaviour
{
  public SkillPicker SkillPickerScript;

  public Quaternion PudgeRotationBeforeHook;
  public Button SkillButton;

  public float CoolDown;
  public int StartManaCost = 110;
  public double HookDamage;
  public double HookRange;

  public bool IsHookActive;

  public GameObject HookModel;

  private Controller _playerController;
  private PlayerCharacteristics _playerCharacteristics;
  private TouchCameraMove _mainCameraMove;

  private ulong _lastMoveHash;
  private bool _isHookStarted;
  private Vector3 _hookPositionTarget;
  private float _timeForEndingAnimation;
  private float _startAnimationTime;
  private GameObject _newHookObject;
  private float _timeGoingHook;
  private Vector3 _hookStartPosition;
  private GameObject _hookObject;
  private GameObject _hookObjectDuplicate;
  private GameObject _wristObject;

  private PhotonView _photonViewObject;

  private void SetDefs()
  {
    if (Picker.MainPlayer == null) return;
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
      if (_playerController == null) return;
    }

    // Only the owning client arms and launches the hook. Other clients animate it from the synced
    // data.
    if (!_photonViewObject.isMine) return;
    if (_playerController.IsDie || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
    {
      if (_isHookStarted)
        StopSkill();
      _playerController = null;
      _photonViewObject = null;
      enabled = false;
      return;
    }

    // The weapon objects are looked up lazily, because the picked hero may not exist yet.
    if (_hookObject == null)
    {
      var pickedHero = Picker.MainPlayer.GetComponent<GeneralPlayerSettings>().PickedHero;
      if (pickedHero != null)
      {
        _hookObject = pickedHero.GetComponent<MainElements>().ActiveSkillWeapon01;
        _hookObjectDuplicate = pickedHero.GetComponent<MainElements>().ActiveSkillWeapon02;
        _wristObject = pickedHero.GetComponent<MainElements>().ItemWrist;
      }
    }
    
    if (IsHookActive && !_isHookStarted)
    {
      if (!_mainCameraMove.SkipMove)
        _mainCameraMove.SkipMove = IsHookActive;
      if (!(_mainCameraMove.ClickedStamp).Equals(_lastMoveHash))
      {
        // A tap that hits nothing is no target: the hook stays armed for the next tap.
        if (HitRay() == Vector3.zero)
        {
          // The miss is marked consumed so the same tap is not raycast again every tick.
          _lastMoveHash = _mainCameraMove.ClickedStamp;
          return;
        }
        // Level 0 costs 110 mana with a 14-second cooldown. Level 3 costs 140 with an 11-second
        // cooldown. Update uses the same cost.
        _playerCharacteristics.Model.ManaCurrent -= StartManaCost + 10*_playerCharacteristics.Model.Skill01Level;
        CoolDown = 14 - _playerCharacteristics.Model.Skill01Level;
        SkillPickerScript.CoolDownForSkill(0, CoolDown);
        _hookPositionTarget = HitRay(); 
        _isHookStarted = true;
        HookRange = _playerController.Characteristics.Model.Skill01Level;
        _playerController.IsStunned = true;
        PudgeRotationBeforeHook = _playerController.transform.rotation;
        _playerController.transform.LookAt(new Vector3(_hookPositionTarget.x, _playerController.transform.position.y, _hookPositionTarget.z));
        _playerController.Skill = 1;
        _playerController.PlayerAudio.PlaySound("FSkill");
        // Level 0 gives range 1100 and damage 90. Level 3 gives range 1400 and damage 360.
        HookRange = 1000 + (_playerController.Characteristics.Model.Skill01Level + 1)*100;
        HookDamage = (_playerController.Characteristics.Model.Skill01Level + 1)*90;
        _playerController.AnimatorSpeed = 1.3f;
        // First throws if the controller has no clip named "Skill01".
        _timeForEndingAnimation = _playerController.gameObject.GetComponent<AnimatorClass>().PlayerAnimator
          .runtimeAnimatorController.animationClips.First(x => x.name == "Skill01").length;
        _startAnimationTime = Time.time;
      }
    }
    // Fires once per cast, 23.12% into the clip's length. The null check on _newHookObject keeps
    // it from launching twice.
    if (_isHookStarted && Time.time >= (_startAnimationTime + _timeForEndingAnimation * 0.2312) && _hookObject.activeSelf
        && _newHookObject == null)
    {
      _hookObject.SetActive(false);
      _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill01", false);
      _newHookObject = _hookObjectDuplicate;
      // Gives the flying hook this script, which it reads for HookDamage and calls StopSkill on.
      _newHookObject.GetComponent<HookEnemyFinder>().HookScript = this;
      _hookStartPosition = _wristObject.transform.position;
      _hookObjectDuplicate.SetActive(true);
      _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill02", true);
      // The order matches HookEnemyFinder's indices: start position 0, clip length 1, range 2.
      _photonViewObject.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, _hookStartPosition, _timeForEndingAnimation, (float)HookRange);
    }
  }

  private void Update()
  {
    if(_playerCharacteristics == null) return;
    SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(0) &&
                               _playerCharacteristics.Model.Skill01Level != -1 &&
                               !(_playerCharacteristics.Model.ManaCurrent - (StartManaCost +
                                 10 * _playerCharacteristics.Model.Skill01Level) < 0);
  }

  public void StopSkill()
  {
    _newHookObject = null;
    _hookObjectDuplicate.SetActive(false);
    _hookObject.SetActive(true);
    // Broadcasts the weapon visibility states in this order, ending with Skill01 shown.
    _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill02", false);
    _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill03", false);
    _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill01", true);
    // When Dismember has set Skill to -1, its stun and skill state are left untouched.
    if (_playerController.Skill != -1)
    {
      _playerController.Skill = 0;
      _playerController.IsStunned = false;
    }
    _mainCameraMove.SkipMove = false;
    _playerController.IsAttackPaused = false;
    _isHookStarted = false;
    IsHookActive = false;
    SkillPickerScript.SkillsActive[0] = false;
  }

  public void StartHook(bool isAutoDisable)
  {
    IsHookActive = !IsHookActive;
    _mainCameraMove.SkipMove = IsHookActive;
    // Stores the current stamp so the button tap is not taken as the aim point.
    _lastMoveHash = _mainCameraMove.ClickedStamp;
    _playerController.IsAttackPaused = IsHookActive;
    SkillPickerScript.SkillsActive[0] = IsHookActive;
    if (!IsHookActive)
    {
      _mainCameraMove.SkipMove = false;
    }
  }

  private Vector3 HitRay()
  {
    // Casts from the last touch position and returns the first hit point at any distance.
    var ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
    RaycastHit hit;
    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
    {
      return hit.point;
    }
    // A tap that hits nothing gives the world origin, which FixedUpdate takes for no target.
    return Vector3.zero;
  }
}
