/*
 * Runs the hero's first skill as a timed area strike, driven tick by tick from FixedUpdate.
 * StartEarthShock toggles IsEarthShockActive. The next tick spends mana, starts a 5 second
 * cooldown on slot 0 and stuns the caster. About 0.5 s later, every living enemy within 8 units is
 * damaged and slowed once, and about 0.87 s after the start StopSkill resets the state. Slows are
 * tracked in _debuffedEnemies and lifted by StopDebuffs 4 s after the strike, or at once on death
 * or reconnection. Dependencies are read lazily from Picker, or from parent components for a bot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EarthShock : MonoBehaviour
{
    /// <summary>
    /// When set, SetDefs reads the controller from parent objects instead of Picker, and Update
    /// leaves the UI button untouched.
    /// </summary>
    public bool BotSkill;
    public LayerMask TargetMask;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;
    /// <summary>
    /// Mana removed on each cast. CanUse only requires the balance not to go below zero, so exactly
    /// 75 mana left still allows a cast.
    /// </summary>
    public int StartManaCost = 75;

    public double EarthShockDamage;
    public double EarthShockRadius;
    public double EarthShockSlowMoving;
    
    public bool IsEarthShockActive;
    public PhotonView PlayerPhotonView;

    /// <summary>
    /// Both times are multiplied by 100/30 where they are used: 0.26 gives about 0.87 s from cast
    /// to StopSkill, and 0.15 gives 0.5 s from cast to the strike.
    /// </summary>
    private float _animationMaxTime = 0.26f;
    private float _animationShockTime = 0.15f;

    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    /// <summary>
    /// Makes the cast step (mana, cooldown, stun) run once per activation. StopSkill clears it
    /// together with _isShocked, which does the same for the strike step.
    /// </summary>
    private bool _isEarthShockStarted;
    private float _startedTime;
    private float _startedTimeForDebuff;
    private bool _isShocked;
    private GameObject _earthShockObject;

    /// <summary>
    /// Enemies slowed by the current cast. The Contains check keeps each view in it once, so each
    /// one later gets a single RemoveDebuff.
    /// </summary>
    private List<PhotonView> _debuffedEnemies = new List<PhotonView>();

    // Получение основных зависимостей
    private void SetDefs()
    {
        if (BotSkill)
        {
            // A bot's skill sits under its own character, so the controller and characteristics
            // come from the parent hierarchy.
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            PlayerPhotonView = _playerController.PhotonViewObject;
            return;
        }
        
        // Until Picker knows the local player, the fields stay null and FixedUpdate calls this
        // again on the next tick.
        if (Picker.MainPlayer == null)
        {
            return;
        }

        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        PlayerPhotonView = _playerController.PhotonViewObject;
    }

    public bool CanUse()
    {
        // Returns false until SetDefs has filled the characteristics. A Skill01Level of -1 means
        // the skill is not learned yet.
        if (_playerCharacteristics == null)
        {
            return false;
        }
        return _playerCharacteristics.Model.Skill01Level != -1 &&
               _playerCharacteristics.Model.ManaCurrent - StartManaCost >= 0;
    }

    private void Update()
    {
        if (_playerCharacteristics == null || BotSkill)
        {
            return;
        }
        
        // The button is usable only when slot 0's cooldown reads exactly zero and there is enough
        // mana.
        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(0) && CanUse();
    }

    public void FixedUpdate()
    {
        // Если нет игрока, то подгружаются зависимости
        if (_playerController == null)
        {
            SetDefs();

            // Если после подгрузки зависимостей для игрока всё ещё нямае, то выходим с функции
            if (_playerController == null)
            {
                return;
            }
        }

        // Если игрок мёртв, то останавливаем скилл. Также деактивация актуальна при переподключении
        if (_playerController.IsDie ||
            (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting))
        {
            // StopDebuffs must run before PlayerPhotonView is cleared below, because it sends that
            // view's viewID with each RemoveDebuff.
            if (_debuffedEnemies.Any())
            {
                StopDebuffs();
            }

            StopSkill();
            _playerController = null;
            PlayerPhotonView = null;
            // Clearing the controller means SetDefs runs again if the component is enabled later.
            enabled = false;
            return;
        }

        // Если объекта скилла для игрока нет, то получаем его из свойств
        if (_earthShockObject == null)
        {
            // PickedHero may still be null, in which case the strike step waits, since it requires
            // _earthShockObject.
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero; 
            if (pickedHero != null)
            {
                _earthShockObject = pickedHero.GetComponent<MainElements>().SpecialElementForSkill2;
            }
        }

        // Если кнопка нажата, то выполняется запуск скилла
        if (IsEarthShockActive && !_isEarthShockStarted && _playerController != null)
        {
            _isEarthShockStarted = true;
            _playerController.Skill = 1;
            if (SkillPickerScript)
            {
                SkillPickerScript.CoolDownForSkill(0, 5);
            }

            _playerCharacteristics.Model.ManaCurrent -= StartManaCost;
            // Example: with Skill01Level 0, damage is 40 + 1 * 50 = 90 and slow is 15 + 1 * 10 =
            // 25. At level 3 they are 240 and 55.
            EarthShockDamage = 40 + (_playerCharacteristics.Model.Skill01Level + 1) * 50;
            EarthShockSlowMoving = (15 + (_playerCharacteristics.Model.Skill01Level + 1) * 10);
            _startedTime = Time.time;

            if (_playerController.PlayerAudio)
            {
                _playerController.PlayerAudio.PlaySound("FSkill");
            }
            // The caster stays stunned until StopSkill clears this at the end of the animation.
            _playerController.IsStunned = true;
        }

        // Когда персонаж начинает скидывать руки вниз, то надо активировать объект скилла и одновременно наложить на врагов дебаффы
        if (_isEarthShockStarted && _earthShockObject && Time.time >= _startedTime + _animationShockTime * 100f / 30f && !_isShocked)
        {
            _earthShockObject.SetActive(true);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", true);
            
            // The search uses a fixed radius of 8 units around the caster.
            Collider[] collidersInRange = Physics.OverlapSphere (_playerController.transform.position, 8f,
                TargetMask);
            foreach (var target in collidersInRange)
            {
		// Colliders named TowerShower are skipped and take no damage.
		if (target.name == "TowerShower")
                {
                    continue;
                }
                var victimController = target.GetComponentInParent<Controller>();
                // Only living units whose IsSentinel differs from the caster's are hit.
                if (victimController != null && victimController.Characteristics.IsSentinel != _playerCharacteristics.IsSentinel && !victimController.IsDie)
                {
                    var enemyPhotonView = victimController.PhotonViewObject;
                    // Damage is sent to every enemy hit. The slow is only sent to views not
                    // already in the list.
                    enemyPhotonView.RPC("SyncDamage", PhotonTargets.AllBuffered, 
                        enemyPhotonView.viewID, EarthShockDamage, _playerController.PhotonViewObject.viewID);
                    if (!_debuffedEnemies.Contains(enemyPhotonView))
                    {
                        enemyPhotonView.RPC("SetDebuff", PhotonTargets.AllBuffered, "slow", EarthShockSlowMoving,
                            _playerController.PhotonViewObject.viewID);
                        _debuffedEnemies.Add(enemyPhotonView);
                    }
                }
            }

            // Starts the 4 second window after which StopDebuffs lifts the slows.
            _startedTimeForDebuff = Time.time;
            _isShocked = true;
        }
        
        // Если время анимации скилла истекло, то останавливаем её
        if (_isEarthShockStarted && Time.time >= _startedTime + _animationMaxTime * 100f / 30f)
        {
            StopSkill();
        }

        // Checked on every tick, but it only acts while some enemy is still slowed.
        if (Time.time >= _startedTimeForDebuff + 4f && _debuffedEnemies.Any())
        {
            StopDebuffs();
        }
    }

    private void StopDebuffs()
    {
        foreach (var enemy in _debuffedEnemies)
        {
            // Views destroyed in the meantime are skipped, and the list is cleared either way.
            if (enemy != null)
            {
                enemy.RPC("RemoveDebuff", PhotonTargets.AllBuffered, "slow", PlayerPhotonView.viewID);
            }
        }
        
        _debuffedEnemies.Clear();
    }
    
    // Остановка скилла и его сброс
    private void StopSkill()
    {
        // Skill is reset only while it still holds this skill's value 1, so a value written by
        // another skill is kept.
        if (_playerController.Skill == 1)
        {
            _playerController.Skill = 0;
        }
        
        _isEarthShockStarted = false;
        IsEarthShockActive = false;
        _playerController.IsStunned = false;
        _isShocked = false;
        if (SkillPickerScript != null)
        {
            SkillPickerScript.SkillsActive[0] = false;
        }
    }
    
    // Вызов скилла из интерфейса
    public void StartEarthShock(bool isAutoDisable)
    {
        // Toggles regardless of the argument. An auto-disable call from SkillPicker.StartSkill
        // therefore flips the flag just as a button press does.
        IsEarthShockActive = !IsEarthShockActive;
        if (SkillPickerScript != null)
        {
            SkillPickerScript.SkillsActive[0] = IsEarthShockActive;
        }
    }
}
