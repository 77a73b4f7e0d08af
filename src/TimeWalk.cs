/*
 * Runs a targeted dash for the local player that also gives back recently taken damage.
 * StartTimeWalk arms the skill and suspends the camera's tap-to-move; FixedUpdate then waits for a
 * new tap, raycasts it into a target, walks toward it until in range, and starts a timed sequence:
 * effect and network sync, a lerped move, then StopSkill. Hits reported through GeneralNPCScript
 * are kept for two seconds each, and their sum is added to health when the move begins. StopSkill
 * resets the shared flags so the skill can be armed again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TimeWalk : MonoBehaviour
{
    public float TimeForEndingAnimation;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;

    public int StartManaCost = 40;
    public float CoolDown = 0;
    public float TimeWalkRange = 0;
    public bool IsTimeWalkActive;

    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    private TouchCameraMove _mainCameraMove;
    /// <summary>
    /// ClickedStamp value recorded at arming or targeting; a different current value means the
    /// player has tapped since.
    /// </summary>
    private ulong _lastMoveHash;

    private bool _isTimeWalkStarted;
    private bool _startedTransfer;

    private Vector3 _timeWalkPositionTarget;

    private float _startAnimationTime;

    private PhotonView _photonViewObject;

    private GameObject _timeWalkEffect;

    private Coroutine _moveCoroutine;

    private bool _isTimeWalkStartedEffect;

    private Vector3 _lastCopyLocation;

    private float _lastTimePuttedCopy;

    private float _lastAnimatorSpeed = -1f;

    /// <summary>
    /// Each entry pairs the time a hit arrived with its damage; DamageCountdown removes it two
    /// seconds later.
    /// </summary>
    private  List<KeyValuePair<float, double>> _recentDamage = new List<KeyValuePair<float, double>>();

    private IEnumerator DamageCountdown(KeyValuePair<float, double> keyValue)
    {
        yield return new WaitForSeconds(2f);
        _recentDamage.Remove(keyValue);

    }

    private void SetDefs()
    {
        if (Picker.MainPlayer == null)
            return;
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        _photonViewObject = Picker.MainPlayer.GetComponentInParent<PhotonView>();
        _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();

        var generalNpcScript = _photonViewObject.GetComponentInChildren<GeneralNPCScript>();
        generalNpcScript.SetDamageHandler += SetDamageHandler;
    }

    private void SetDamageHandler(double damage, PlayerCharacteristics enemyCharacteristics)
    {
        var keyValue = new KeyValuePair<float, double>(Time.time, damage);
        _recentDamage.Add(keyValue);
        StartCoroutine(DamageCountdown(keyValue));

    }

    private void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();
            if (_playerController == null)
                return;
        }
        // Only the owner of the player's PhotonView drives the skill; other clients see it through
        // the RPCs sent below.
        if (!_photonViewObject.isMine)
            return; 
        if (_playerController.IsDie || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
            _playerController = null;
            _photonViewObject = null;
            enabled = false;
            return;
        }
        if (_timeWalkEffect == null && _playerController != null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHero != null)
                _timeWalkEffect = pickedHero.GetComponent<MainElements>().SpecialElementForSkill;
        }
        // A tap made after a target is chosen cancels the skill, and the stamp is reset to 0.
        if(_timeWalkPositionTarget != Vector3.zero && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
        {
            StopSkill();
            _mainCameraMove.ClickedStamp = 0;
            return;
        }
        if(IsTimeWalkActive && !_isTimeWalkStarted)
        {
            if (!_mainCameraMove.SkipMove)
            {
                _mainCameraMove.SkipMove = IsTimeWalkActive;
            }
            // Proceed on a tap made since arming, or when a target is already held from an earlier
            // tick.
            if (!_mainCameraMove.ClickedStamp.Equals(_lastMoveHash) || _timeWalkPositionTarget != Vector3.zero)
            {
                if (_timeWalkPositionTarget == Vector3.zero)
                {
                    // A ray that hits nothing gives Vector3.zero, which counts as "no target", so
                    // the skill stays armed and waits for the next tap.
                    _timeWalkPositionTarget = HitRay();
                    _lastMoveHash = _mainCameraMove.ClickedStamp;
                    if (_timeWalkPositionTarget == Vector3.zero)
                        return;
                }
                TimeWalkRange = 1175;
                // 1175 / 45 is about 26.1 units; the check compares squared distances, so the
                // limit is about 681.8.
                var maxDistance = TimeWalkRange / 45;

                var distance = Calc.GetSqrDistLinear(_playerController.transform.position, _timeWalkPositionTarget);
                if (distance > maxDistance * maxDistance)
                {
                    // Out of range: walk toward the target and check again next tick, keeping the
                    // target until in range or a new tap cancels.
                    _playerController.Move(_timeWalkPositionTarget);
                    return;
                }
                // Start skill timer

                _playerCharacteristics.Model.ManaCurrent -= StartManaCost;
                // Cooldown drops by 6 per level: level 1 gives 18, level 3 gives 6.
                CoolDown = 24 - _playerCharacteristics.Model.Skill01Level * 6;
                SkillPickerScript.CoolDownForSkill(0, CoolDown);
                _isTimeWalkStarted = true;

                _playerController.IsStunned = true;
                _playerController.transform.LookAt(new Vector3(_timeWalkPositionTarget.x, _playerController.transform.position.y, _timeWalkPositionTarget.z));
                _playerController.Skill = 1;

                _playerController.PlayerAudio.PlaySound("FSkill");

                var planeDistance = Calc.GetSqrDistLinear(_playerController.transform.position, _timeWalkPositionTarget);
                // planeDistance is used as a squared distance, so the speed below is 2 - squared
                // distance / 1175: 400 gives about 1.66, the limit of about 681.8 about 1.42;
                // nearer targets play faster.
                var lowerMaxDistance = TimeWalkRange / planeDistance;

                _lastAnimatorSpeed = _playerController.AnimatorSpeed;
                _playerController.AnimatorSpeed = 2 - 1 / lowerMaxDistance;

                _startAnimationTime = Time.time;
                var animation = _playerController.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips.First(
                    x => x.name == "Skill01");
                // The sequence lasts the clip length divided by this speed; a 1.5 s clip at speed
                // 1.5 takes 1 s, with the effect in the first 0.3 s, the move from 0.3 to 0.7 s
                // and StopSkill at 1 s.
                TimeForEndingAnimation = animation.length / _playerController.AnimatorSpeed;
            }
        }

        if(_isTimeWalkStarted)
        {
            // Runs once in the first 30% of the sequence: shows the effect locally and, buffered
            // for all clients, shows it there and sends the 30% time and the target as one-time
            // data.
            if (Time.time < _startAnimationTime + TimeForEndingAnimation * 0.3 && _timeWalkEffect != null && !_timeWalkEffect.activeSelf && !_isTimeWalkStartedEffect)
            {
                _isTimeWalkStartedEffect = true;
                _timeWalkEffect.SetActive(true);
                _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", true);
                _photonViewObject.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, TimeForEndingAnimation * 0.3f, _timeWalkPositionTarget);
            }

            // Also runs once: the move takes 40% of the sequence and ends 4 units above the
            // target.
            if (Time.time >= _startAnimationTime + TimeForEndingAnimation * 0.3 && _timeWalkEffect != null && !_startedTransfer)
            {
                _startedTransfer = true;
                _moveCoroutine = StartCoroutine(MoveToPosition(_timeWalkPositionTarget + new Vector3(0, 4, 0), TimeForEndingAnimation * 0.4f));

                double damage = 0;

                // Heals by all damage recorded in the last two seconds; hits of 30 and 45 give
                // back 75.
                foreach (var item in _recentDamage)
                {
                    damage += item.Value;
                }

                _playerCharacteristics.Model.HealthCurrent += damage;
            }

            if (Time.time >= _startAnimationTime + TimeForEndingAnimation)
            {
                StopSkill();
            }
        }
    }

    public IEnumerator MoveToPosition(Vector3 position, float timeToMove)
    {
        var currentPos = _playerController.transform.position;
        var t = 0f;
        while (t < 1)
        {
            // t grows by the frame's share of timeToMove; Vector3.Lerp clamps t to 1, so the last
            // frame lands exactly on position.
            t += Time.deltaTime / timeToMove;
            try
            {
                _playerController.transform.position = Vector3.Lerp(currentPos, position, t);
            }
            catch
            {
                // ignored
            }
            yield return null;
        }
    }

    private void Update()
    {
        if (_playerCharacteristics == null)
        {
            return;
        }
        // Interactable only when the slot 0 cooldown check passes, the skill is learned and mana
        // covers StartManaCost.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(0) && _playerCharacteristics.Model.Skill01Level != -1
                                   && !(_playerCharacteristics.Model.ManaCurrent - StartManaCost < 0);
    }

    public void StopSkill()
    {
        if (_moveCoroutine != null)
            StopCoroutine(_moveCoroutine);
        if (_timeWalkEffect)
        {
            _timeWalkEffect.SetActive(false);
            _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", false);
        }
        if (_playerController.Skill != -1)
        {
            _playerController.Skill = 0;
        }

        // Only a speed saved at dash start is restored, so stopping an armed but unstarted skill
        // leaves the animator speed as is.
        if (_lastAnimatorSpeed > -1f)
        {
            _playerController.AnimatorSpeed = _lastAnimatorSpeed;
            _lastAnimatorSpeed = -1f;
        }

        _startedTransfer = false;
        _playerController.IsStunned = false;
        _mainCameraMove.SkipMove = false;
        _isTimeWalkStarted = false;
        IsTimeWalkActive = false;
        _timeWalkPositionTarget = Vector3.zero;
        _isTimeWalkStartedEffect = false;
        SkillPickerScript.SkillsActive[0] = false;
    }

    public void StartTimeWalk(bool isAutoDisable)
    {
        IsTimeWalkActive = !IsTimeWalkActive;
        _mainCameraMove.SkipMove = IsTimeWalkActive;
        // Recording the current stamp means only a tap made after this call selects a target.
        _lastMoveHash = _mainCameraMove.ClickedStamp;
        SkillPickerScript.SkillsActive[0] = IsTimeWalkActive;
        if (!IsTimeWalkActive)
        {
            _mainCameraMove.SkipMove = false;
            // A target picked before the dash began goes with the skill; a running dash keeps its own.
            if (!_isTimeWalkStarted)
                _timeWalkPositionTarget = Vector3.zero;
        }
    }

    private Vector3 HitRay()
    {
        var ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
        // No layer mask or distance limit is given, so the first collider under the touch becomes
        // the target.
        if (Physics.Raycast(ray, out var hit))
        {
            return hit.point;
        }

        return Vector3.zero;
    }
}
