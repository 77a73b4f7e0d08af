/*
 * Runs a targeted ultimate for the local player or a bot. StartUlt arms it; FixedUpdate then picks
 * and checks an enemy, walks into range, pays mana, starts the animation and lands the hit halfway
 * through the clip. Players pick the target by tapping, through TouchCameraMove click stamps and a
 * ray from the last touch; bots get it from SetCatchedEnemy. The hit goes out as two buffered
 * RPCs. StopSkill erases the payload, restores the controller and clears the cached references, so
 * the next FixedUpdate resolves them again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Лагуна Блейд
/// </summary>
public class LagunaBlade : MonoBehaviour
{
    //Все для бота
    public bool BotSkill;
    public SkillPicker SkillPickerScript;
    //Кнопка обычной способности героя
    public Button SkillButton;
    //Перезарядка
    public float CoolDown;
    //Стартовая стоимость маны
    public int StartManaCost = 280;
    //Дальность полета ульты
    public double UltRange = 600;
    //Урон ульты
    public double UltDamage;
    //Ульта включена?
    public bool IsUltActive;
    //Контроллер игрока
    private Controller _playerController;
    //Кемпол игрока
    private PlayerCharacteristics _playerCharacteristics;
    //Дополнительный модуль управления камерой, чтоб ульта корректно работала
    private TouchCameraMove _mainCameraMove;
    //Штамп нажатия
    private ulong _lastMoveHash;
    //Начала ли ульту
    private bool _isUltStarted;
    //Жертва ульты
    private GameObject _catchedEnemy;
    //Контроллер жертвы ульты
    private Controller _enemyController;
    //Кемпол жертвы ульты
    private PlayerCharacteristics _enemyCharacteristics;
    //Время окончания анимации
    private float _timeForEndingAnimation;
    //Время начала  ульты
    private float _startTimeForUlting;
    //Последний таймер попадания
    private float _lastHitTime;
    //Ударен ли враг?
    private bool _isHittedEnemy;

    /// <summary>
    /// Установить убиваемого игрока
    /// </summary>
    /// <param name="enemyObject">Обьект убиваемого игрока</param>
    public void SetCatchedEnemy(GameObject enemyObject)
    {
        _catchedEnemy = enemyObject;
    }

    /// <summary>
    /// Only the human path sets _mainCameraMove, so every tap-driven branch in FixedUpdate is
    /// skipped for bots.
    /// </summary>
    private void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
        }
        else
        {
            if (Picker.MainPlayer == null)
            {
                return;
            }

            _playerController = Picker.MainController;
            _playerCharacteristics = Picker.MainCharacteristics;
            _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
        }
    }

    /// <summary>
    /// Может ли бот юзать ульту?
    /// </summary>
    /// <returns>Результат</returns>
    public bool CanUse()
    {
        if (_playerCharacteristics == null)
        {
            return false;
        }

        // Ultimate costs by level: 280, then 420 and 680 mana, as deducted in FixedUpdate.
        return _playerCharacteristics.Model.UltimateLevel != -1 &&
               !(_playerCharacteristics.Model.UltimateLevel == 0 && _playerCharacteristics.Model.ManaCurrent - StartManaCost < 0 ||
                 _playerCharacteristics.Model.UltimateLevel == 1 && _playerCharacteristics.Model.ManaCurrent - (StartManaCost + 140) < 0 ||
                 _playerCharacteristics.Model.UltimateLevel == 2 && _playerCharacteristics.Model.ManaCurrent - (StartManaCost + 400) < 0);
    }

    private void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();
            if (_playerController == null)
            {
                return;
            }
        }

        // After StopSkill and the disable, the rest of this tick still runs, but with the ult
        // flags and target cleared none of the later blocks act.
        if (_playerController.IsDie ||
            (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting))
        {
            StopSkill();
            _playerController = null;
            enabled = false;
        }

        // Once a target is held, a tap with a click stamp different from the recorded one cancels
        // the ult, even during the animation.
        if (_mainCameraMove && _catchedEnemy != null && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
        {
            StopSkill();
            _mainCameraMove.ClickedStamp = 0;
            return;
        }

        if (IsUltActive && !_isUltStarted)
        {
            if (_mainCameraMove && !_mainCameraMove.SkipMove)
            {
                _mainCameraMove.SkipMove = IsUltActive;
            }

            // While no tap newer than the recorded one has arrived and no enemy is held, the ult
            // waits armed.
            if (_mainCameraMove && _mainCameraMove.ClickedStamp.Equals(_lastMoveHash) && _enemyCharacteristics == null)
            {
                return;
            }

            if (_mainCameraMove)
            {
                if (_enemyCharacteristics == null)
                {
                    _catchedEnemy = _mainCameraMove.GetRayToTarget(_mainCameraMove.LastTouchPosition);
                }

                // Tapping where GetRayToTarget finds nothing cancels the ult; StopSkill also
                // clears _catchedEnemy, so the next check returns.
                if (_catchedEnemy == null)
                {
                    StopSkill();
                }
            }

            if (!_catchedEnemy && _enemyCharacteristics == null)
            {
                return;
            }

            if (_mainCameraMove)
            {
                // Recording the stamp of the targeting tap means only later taps trigger the
                // cancel check above.
                _lastMoveHash = _mainCameraMove.ClickedStamp;
            }

            if (_catchedEnemy != null && _enemyCharacteristics == null)
            {
                _enemyCharacteristics = _catchedEnemy.gameObject.GetComponentInParent<PlayerCharacteristics>();
            }

            // Allies and unresolved targets are dropped as targets; the ult stays armed.
            if (_enemyCharacteristics == null || _enemyCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel)
            {
                _catchedEnemy = null;
                _enemyCharacteristics = null;
                return;
            }

            // Example: 600 / 35 ≈ 17.1 world units, so the enemy is in range while the value from
            // Calc.GetSqrDistLinear stays at or under about 293.9.
            var distanceFactLinear = UltRange / 35;
            if (Calc.GetSqrDistLinear(_playerController.transform.position, _enemyCharacteristics.transform.position) > distanceFactLinear * distanceFactLinear)
            {
                // Out of range, the player walks toward the target and this block repeats each
                // tick; the held characteristics skip both the tap wait and the raycast.
                _playerController.Move(_catchedEnemy.transform, true, false);
                return;
            }

            // These deductions must stay in step with the costs checked in CanUse.
            if (_playerCharacteristics.Model.UltimateLevel == 0)
            {
                _playerCharacteristics.Model.ManaCurrent -= StartManaCost;
            }
            else if (_playerCharacteristics.Model.UltimateLevel == 1)
            {
                _playerCharacteristics.Model.ManaCurrent -= StartManaCost + 140;
            }
            else if (_playerCharacteristics.Model.UltimateLevel == 2)
            {
                _playerCharacteristics.Model.ManaCurrent -= StartManaCost + 400;
            }

            // Cooldown is 70, 60 and 50 for levels 0 to 2; slot 3 in SkillPicker is the ultimate.
            CoolDown = 70 - _playerCharacteristics.Model.UltimateLevel * 10;

            if (SkillPickerScript)
            {
                SkillPickerScript.CoolDownForSkill(3, CoolDown);
            }

            _playerController.IsStunned = true;
            _playerController.transform.LookAt(new Vector3(_enemyCharacteristics.transform.position.x, _playerController.transform.position.y,
                _enemyCharacteristics.transform.position.z));
            // Skill -1 marks the ult as running; StopSkill restores 0 only while Skill is still
            // -1.
            _playerController.Skill = -1;
            // Damage is 450, 650 and 850 for levels 0 to 2.
            UltDamage = 450 + _playerCharacteristics.Model.UltimateLevel * 200;
            _enemyController = _enemyCharacteristics.GetComponent<Controller>();
            // First throws if the animator has no clip named Ultimate; the clip length sets both
            // the hit time and the end time.
            _timeForEndingAnimation = _playerController.gameObject.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips
                .First(x => x.name == "Ultimate").length;
            _startTimeForUlting = Time.time;
            _isUltStarted = true;
        }

        if (_isUltStarted)
        {
            // A dead victim ends the ult at once, with no damage if the death comes before the
            // hit.
            if (_enemyController != null && _enemyController.IsDie)
            {
                StopSkill();
                return;
            }

            // Example with a 2 s clip: the hit goes out on the first tick at or after 1 s, and the
            // ult ends at 2 s; _isHittedEnemy limits the hit to one per cast.
            if (Time.time >= _startTimeForUlting + _timeForEndingAnimation)
            {
                StopSkill();
            }
            else if (Time.time >= _startTimeForUlting + _timeForEndingAnimation * 0.5f && !_isHittedEnemy)
            {
                _isHittedEnemy = true;
                var hittedEnemyView = _enemyController.GetComponentInParent<PhotonView>();
                // This two-element payload of the victim's view id and 1 is the shape BladeCreator
                // waits for; AllBuffered also delivers it to clients that join later.
                _playerController.PhotonViewObject.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, hittedEnemyView.viewID, 1);
                hittedEnemyView.RPC("SyncDamage", PhotonTargets.AllBuffered, hittedEnemyView.viewID, UltDamage,
                    _playerCharacteristics.GetComponentInParent<PhotonView>().viewID);
            }
        }
    }

    private void StopSkill()
    {
        if (_playerController.PhotonViewObject.isMine)
        {
            _playerController.PhotonViewObject.RPC("SyncOneTimeDataErase", PhotonTargets.AllBuffered);
        }

        _playerController.IsAttackPaused = false;
        if (_playerController.Skill == -1)
        {
            _playerController.Skill = 0;
        }

        _playerController.IsStunned = false;
        _isUltStarted = false;
        IsUltActive = false;
        _enemyCharacteristics = null;
        _enemyController = null;
        // Dropping the player references forces FixedUpdate to call SetDefs again and makes Update
        // skip the button until then.
        _playerCharacteristics = null;
        _playerController = null;
        _catchedEnemy = null;

        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }

        _isHittedEnemy = false;
        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[3] = false;
        }
    }

    /// <summary>
    /// Обновить состояние таймера способности
    /// </summary>
    private void Update()
    {
        // Bots have no button. For players, it is usable only when slot 3 is off cooldown and
        // CanUse allows the cost.
        if (_playerCharacteristics == null || BotSkill)
        {
            return;
        }

        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(3) && CanUse();
    }

    /// <summary>
    /// Активирование ульты
    /// </summary>
    /// <param name="isAutoDisable">Автоотключать?</param>
    public void StartUlt(bool isAutoDisable)
    {
        // Pressing again toggles the ult off; SkipMove, IsAttackPaused and the skill slot follow
        // the new state.
        IsUltActive = !IsUltActive;

        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = IsUltActive;
            // Recording the stamp now makes FixedUpdate wait for a tap made after the button
            // press.
            _lastMoveHash = _mainCameraMove.ClickedStamp;
        }

        _playerController.IsAttackPaused = IsUltActive;

        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[3] = IsUltActive;
        }

        if (!IsUltActive && _mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }
    }
}
