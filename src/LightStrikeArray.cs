/*
 * Casts a ground-targeted strike for the local player or a bot, and gives FierySoul a stack on
 * each cast. StartLightStrike arms it. FixedUpdate, on the owning client only, takes a point from
 * a tap raycast or from SetTargetPosition, walks into range, pays mana and starts the Skill02
 * animation; at 45% of the clip it shows the effect and sends the strike data as a buffered
 * payload. StopSkill ends the cast at the end of the clip or on a new tap. Vector3.zero means no
 * target throughout.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LightStrikeArray : MonoBehaviour
{
    //Все для ботов
    public bool BotSkill;
    public float TimeForEndingAnimation;
    private Vector3 _lightStrikePositionTarget = Vector3.zero;
    //Обычный скиль
    public SkillPicker SkillPickerScript;
    //Кнопка обычной способности героя
    public Button SkillButton;
    //Перезарядка
    public float CoolDown;
    //Стартовая стоимость маны
    public int StartManaCost = 100;
    //Урон
    public double LightStrikeDamage;
    //Время стана
    public double LightStrikeStunTime;
    //Радиус каста
    public float LightStrikeRange;
    public bool IsLightStrikeActive;
    //Контроллер игрока
    private Controller _playerController;
    //Кемпол игрока
    private PlayerCharacteristics _playerCharacteristics;
    //Дополнительный модуль управления камерой, чтоб способность корректно работала
    private TouchCameraMove _mainCameraMove;
    //Штамп нажатия
    private ulong _lastMoveHash;
    //Начала ли анимация скилла
    private bool _isLightStrikeStarted;
    //Время старта анимации для выждания времени от действия
    private float _startAnimationTime;
    //Обьект фотона
    private PhotonView _photonViewObject;
    //Префаб эффекта
    private GameObject _lightStrikeEffect;
    //Скрипт споснбности
    private FierySoul _fierySoul;

    /// <summary>
    /// Установить цель каста
    /// </summary>
    /// <param name="positionTarget">Позиция цели</param>
    public void SetTargetPosition(Vector3 positionTarget)
    {
        _lightStrikePositionTarget = positionTarget;
    }

    /// <summary>
    /// FierySoul must sit on the same object, since each cast calls its AddStack.
    /// </summary>
    private void SetDefs()
    {
        _fierySoul = GetComponent<FierySoul>();

        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            _photonViewObject = _playerController.PhotonViewObject;
        }
        else
        {
            if (Picker.MainPlayer == null)
            {
                return;
            }

            _playerController = Picker.MainController;
            _playerCharacteristics = Picker.MainCharacteristics;
            _photonViewObject = Picker.MainPlayer.GetComponentInParent<PhotonView>();
            _mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
        }
    }

    /// <summary>
    /// Может ли бот юзать способность?
    /// </summary>
    /// <returns>Результат</returns>
    public bool CanUse()
    {
        if (_playerCharacteristics == null)
        {
            return false;
        }

        // Example at level 2: the cost is 100 + 10*2 = 120, so 119 mana is not enough.
        return _playerCharacteristics.Model.Skill02Level != -1 && !(_playerCharacteristics.Model.ManaCurrent - (StartManaCost + 10 * _playerCharacteristics.Model.Skill02Level) < 0);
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

        if (!_photonViewObject.isMine)
        {
            return;
        }

        // On death or a pending reconnect, the cast ends and the component disables itself;
        // clearing the references makes SetDefs run again if the component is re-enabled.
        if (_playerController.IsDie ||
            (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting))
        {
            StopSkill();
            _playerController = null;
            _photonViewObject = null;
            enabled = false;
            return;
        }

        // The effect object comes from the picked hero model and is looked up each tick until that
        // model exists.
        if (_lightStrikeEffect == null && _playerController != null)
        {
            var playerModel = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (playerModel != null)
            {
                _lightStrikeEffect = playerModel.GetComponent<MainElements>().SpecialElementForSkill2;
            }
        }

        // Once a target point is held, a tap with a newer click stamp cancels the cast, including
        // during the animation.
        if (_mainCameraMove && _lightStrikePositionTarget != Vector3.zero && !_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
        {
            StopSkill();
            _mainCameraMove.ClickedStamp = 0;
            return;
        }

        if (IsLightStrikeActive && !_isLightStrikeStarted)
        {
            if (_mainCameraMove && !_mainCameraMove.SkipMove)
            {
                _mainCameraMove.SkipMove = IsLightStrikeActive;
            }

            // While no newer tap has arrived and no point is held, the cast waits armed.
            if (_mainCameraMove && _mainCameraMove.ClickedStamp.Equals(_lastMoveHash) && _lightStrikePositionTarget == Vector3.zero)
            {
                return;
            }

            if (_mainCameraMove && _lightStrikePositionTarget == Vector3.zero)
            {
                _lightStrikePositionTarget = HitRay();
                _lastMoveHash = _mainCameraMove.ClickedStamp;
                // A ray that hits nothing leaves the cast armed; its stamp is already recorded, so
                // the next tap is tried.
                if (_lightStrikePositionTarget == Vector3.zero)
                {
                    return;
                }
            }

            // Example: 625 / 60 ≈ 10.4 world units, so the point is in range while
            // Calc.GetSqrDistLinear gives at most about 108.5; beyond that, the player walks
            // toward it each tick.
            LightStrikeRange = 625;
            var distanceFactLinear = LightStrikeRange / 60;
            if (Calc.GetSqrDistLinear(_playerController.transform.position, _lightStrikePositionTarget) > distanceFactLinear * distanceFactLinear)
            {
                _playerController.Move(_lightStrikePositionTarget);
                return;
            }

            // The stack is added before the mana is paid, and only once the cast is in range.
            _fierySoul.AddStack();

            _playerCharacteristics.Model.ManaCurrent -= (StartManaCost + 10 * _playerCharacteristics.Model.Skill02Level);

            CoolDown = 7;

            if (SkillPickerScript)
            {
                SkillPickerScript.CoolDownForSkill(1, CoolDown);
            }

            _isLightStrikeStarted = true;
            _playerController.IsStunned = true;
            _playerController.transform.LookAt(new Vector3(_lightStrikePositionTarget.x, _playerController.transform.position.y, _lightStrikePositionTarget.z));
            // Skill 2 marks this cast as running for the controller.
            _playerController.Skill = 2;
            if (_playerController.PlayerAudio)
            {
                _playerController.PlayerAudio.PlaySound("SSkill");
            }

            // Example at level 2: damage is 80 + 2*40 = 160 and stun is 1.6 + 2*0.3 = 2.2.
            LightStrikeDamage = 80 + _playerCharacteristics.Model.Skill02Level * 40;
            LightStrikeStunTime = 1.6 + _playerCharacteristics.Model.Skill02Level * 0.3;

            _playerController.AnimatorSpeed = 1;
            _startAnimationTime = Time.time;
            // First throws if the animator has no Skill02 clip. With a 2 s clip, the strike data
            // goes out from 0.9 s and the cast ends at 2 s.
            TimeForEndingAnimation = _playerController.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips
                .First(x => x.name == "Skill02").length;
        }

        if (_isLightStrikeStarted)
        {
            if (Time.time >= _startAnimationTime + TimeForEndingAnimation * 0.45 && _lightStrikeEffect != null)
            {
                _lightStrikeEffect.SetActive(true);
                _photonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", true);
                // The payload order (position, stun time, damage) matches the indices
                // LightStrikeEnemyFinder reads.
                _photonViewObject.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, _lightStrikePositionTarget, LightStrikeStunTime, LightStrikeDamage);
            }

            if (Time.time >= _startAnimationTime + TimeForEndingAnimation)
            {
                StopSkill();
            }
        }
    }

    /// <summary>
    /// Обновить состояние таймера способности
    /// </summary>
    private void Update()
    {
        if (_playerCharacteristics == null || BotSkill)
        {
            return;
        }

        // For players, the button is usable only when slot 1 is off cooldown and CanUse allows the
        // cost; bots skip this.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(1) && CanUse();
    }

    /// <summary>
    /// Остановка навыка
    /// </summary>
    public void StopSkill()
    {
        // The controller's state is left alone when Skill is -1, the value the ultimate uses, or
        // 1.
        if (_playerController.Skill != -1 && _playerController.Skill != 1)
        {
            _playerController.Skill = 0;
            _playerController.IsStunned = false;
        }

        // Resetting the point to zero is what lets the next cast wait for a new target.
        _lightStrikePositionTarget = Vector3.zero;
        _isLightStrikeStarted = false;
        IsLightStrikeActive = false;

        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = false;
        }

        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[1] = false;
        }
    }

    /// <summary>
    /// Активирование способности
    /// </summary>
    /// <param name="isAutoDisable">Автоотключать?</param>
    public void StartLightStrike(bool isAutoDisable)
    {
        IsLightStrikeActive = !IsLightStrikeActive;

        if (_mainCameraMove)
        {
            _mainCameraMove.SkipMove = IsLightStrikeActive;
            // Recording the stamp makes FixedUpdate wait for a tap made after the button press.
            _lastMoveHash = _mainCameraMove.ClickedStamp;
        }

        if (SkillPickerScript)
        {
            SkillPickerScript.SkillsActive[1] = IsLightStrikeActive;
        }

        if (_mainCameraMove && !IsLightStrikeActive)
        {
            _mainCameraMove.SkipMove = false;
        }
    }

    /// <summary>
    /// Рейкаст из камеры к месту тача игрока
    /// </summary>
    /// <returns>Позиция</returns>
    private Vector3 HitRay()
    {
        // A miss returns Vector3.zero, the same value as no target, so a hit exactly at the origin
        // also reads as a miss.
        var ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
        if (Physics.Raycast(ray, out var hit, Mathf.Infinity))
        {
            return hit.point;
        }

        return Vector3.zero;
    }
}
