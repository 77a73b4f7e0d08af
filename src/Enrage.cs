/*
 * Runs an ultimate that boosts Furyswipes damage and adds armor for a timed window. StartEnrage
 * sets a flag. FixedUpdate then starts the cooldown, hooks the armor callback into the
 * characteristics, sets the extra fury damage, shows both arm effects and stuns the caster during
 * the cast animation. After the animation the caster is freed and the timer restarts, and
 * EnrageTime seconds later StopSkill reverts everything. Bots read references from their parents,
 * players from Picker.
 */
using UnityEngine;
using UnityEngine.UI;

public class Enrage : MonoBehaviour
{
    public bool BotSkill;

    public double FuryswipesMultiplier = 1.5;

    public float CoolDown;

    public double DamageStop = 0.2;

    public double EnrageTime = 4;


    public SkillPicker SkillPickerScript;

    public Furyswipes FurySwipesScript;

    public Button SkillButton;


    public bool IsEnrageActive;

    public PhotonView PlayerPhotonView;


    private Controller _playerController;

    private PlayerCharacteristics _playerCharacteristics;

    private bool _isEnrageStarted;

    private float _startedTime;

    /// <summary>
    /// Scaled by 100 / 30 in FixedUpdate, which adds about 0.57 seconds to the one-second stun.
    /// </summary>
    private float _animationMaxTime = 0.17f;

    /// <summary>
    /// Starts at -1 so the first Update always computes the multiplier.
    /// </summary>
    private int _lastSkillLevel = -1;

    private bool _stoppedSkill;

    private GameObject _enrageEffectLeftArm;

    private GameObject _enrageEffectRightArm;

    private Furyswipes _lastFuryLevel;

    private void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            PlayerPhotonView = _playerController.PhotonViewObject;
        }
        else
        {
            if (Picker.MainPlayer == null)
                return;
            _playerController = Picker.MainController;
            _playerCharacteristics = Picker.MainCharacteristics;
            PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
        }
    }

    private void Update()
    {
        if (_playerCharacteristics == null)
            return;
        if (!BotSkill)
            SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(3)
                                && _playerCharacteristics.Model.UltimateLevel != -1;
        // Recomputes only when the level changes: level 0 gives 1.5, level 2 gives 2.0.
        if (_playerCharacteristics.Model.UltimateLevel == _lastSkillLevel)
            return;
        _lastSkillLevel = _playerCharacteristics.Model.UltimateLevel;
        FuryswipesMultiplier = 1.25 + (_playerCharacteristics.Model.UltimateLevel + 1) * 0.25;
    }

    public void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();

            if (_playerController == null)
                return;
        }

        // Execution goes on this frame, so the later blocks check for the cleared controller.
        if (_playerController.IsDie
            || SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
            _playerController = null;
            PlayerPhotonView = null;
            enabled = false;
        }

        if (_enrageEffectLeftArm == null && _playerController != null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHero != null)
            {
                _enrageEffectLeftArm = pickedHero.GetComponent<MainElements>().ActiveSkillWeapon01;
                _enrageEffectRightArm = pickedHero.GetComponent<MainElements>().ActiveSkillWeapon02;
                
            }
        }

        if (IsEnrageActive && !_isEnrageStarted && _playerController != null)
        {
            _isEnrageStarted = true;

            _playerController.Skill = -1;//Отменяется дефолтная анимация скилла

            // Level 0 gives 50 seconds, level 3 gives 20.
            CoolDown = 50 - _playerCharacteristics.Model.UltimateLevel * 10;

            if (SkillPickerScript)
                SkillPickerScript.CoolDownForSkill(3, CoolDown);

            // The characteristics call this delegate for extra armor, and StopSkill sets it back
            // to null.
            _playerCharacteristics.GetAdditionalDynamicArmor = GetAdditionalDynamicArmor;
            // Stores only the surplus over base damage: with FuryDamage 15 and a multiplier of
            // 1.5, this is 7.5.
            FurySwipesScript.AdditionalFuryDamage = FurySwipesScript.FuryDamage * FuryswipesMultiplier - FurySwipesScript.FuryDamage;
            _enrageEffectLeftArm.SetActive(true);
            _enrageEffectRightArm.SetActive(true);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill01", true);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill02", true);

            _startedTime = Time.time;
            _playerController.IsStunned = true;
        }

        // Frees the caster about 1.57 seconds after the cast. _stoppedSkill makes this run once,
        // and resetting the start time makes EnrageTime count from this point.
        if (_isEnrageStarted && Time.time >= _startedTime + 1 + _animationMaxTime * 100 / 30
            && !_stoppedSkill)
        {
            // Resets the skill only if nothing else changed it in the meantime.
            if (_playerController.Skill == -1)
                _playerController.Skill = 0;
            _playerController.IsStunned = false;
            _stoppedSkill = true;
            _startedTime = Time.time;
        }

        if (_isEnrageStarted && Time.time >= _startedTime + EnrageTime)
            StopSkill();
    }

    private double GetAdditionalDynamicArmor()
    {
        return IsEnrageActive ? DamageStop : 0;
    }

    private void StopSkill()
    {
        // The arm effects may not have been found yet, and in that case their RPCs are skipped.
        if (_enrageEffectLeftArm)
        {
            _enrageEffectLeftArm.SetActive(false);
            _enrageEffectRightArm.SetActive(false);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill01", false);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "Skill02", false);
        }

        FurySwipesScript.AdditionalFuryDamage = 0D;
        _isEnrageStarted = false;
        IsEnrageActive = false;
        _playerCharacteristics.GetAdditionalDynamicArmor = null;
        _stoppedSkill = false;
        if (SkillPickerScript != null) SkillPickerScript.SkillsActive[3] = false;
    }

    public void StartEnrage(bool isAutoDisable)
    {
        // Auto-disable requests are ignored. The skill ends only by its timer, by death or by
        // reconnecting.
        if (isAutoDisable)
            return;

        IsEnrageActive = true;
        if (SkillPickerScript != null) SkillPickerScript.SkillsActive[3] = IsEnrageActive;
    }
}
