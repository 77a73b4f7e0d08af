/*
 * Runs an active skill on slot 1 that raises attack speed for a limited number of attacks.
 * StartOverpower sets a flag. FixedUpdate then spends mana, starts a 10 second cooldown, plays the
 * cast animation and sound, stuns the caster briefly and adds OverpowerSpeedUp to attack speed,
 * saving the old value. The skill ends after OverpowerTime seconds or once enough damage events
 * are counted from changes in DamagedStamp. StopSkill then restores the saved speed and hides the
 * effect. Bots take references from their parents, players from Picker.
 */
using UnityEngine;
using UnityEngine.UI;

public class Overpower : MonoBehaviour
{
    public bool BotSkill;

    public int StartManaCost = 35;

    public double OverpowerSpeedUp = 400;

    public int OverpowerAttacks = 3;

    public double OverpowerTime = 15;


    public SkillPicker SkillPickerScript;

    public Button SkillButton;


    public bool IsOverpowerActive;

    public PhotonView PlayerPhotonView;


    private Controller _playerController;

    private PlayerCharacteristics _playerCharacteristics;

    private bool _isOverpowerStarted;

    private float _startedTime;

    /// <summary>
    /// Scaled by 100 / 30 and divided by 1.7 to give the stun window.
    /// </summary>
    private float _animationMaxTime = 0.24f;

    /// <summary>
    /// Attack speed before the boost, put back when the skill stops.
    /// </summary>
    private float _lastUppedSpeedOfAttack;

    /// <summary>
    /// The controller's last seen damage stamp; a change means one more attack landed.
    /// </summary>
    private ulong _lastDamagedStamp;

    private int _damagesMade;

    private bool _stoppedSkill;

    private GameObject _overPowerEffect;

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

    public bool CanUse()
    {
        if (_playerCharacteristics == null)
            return false;

        // The cost is 35 + 10 per level counted from zero, e.g. 45 at level 0 and 65 at level 2.
        // The same sum is subtracted on cast.
        return _playerCharacteristics.Model.Skill02Level != -1
                && !(_playerCharacteristics.Model.ManaCurrent - (StartManaCost + (_playerCharacteristics.Model.Skill02Level+1)*10) < 0);
    }

    private void Update()
    {
        if (_playerCharacteristics == null || BotSkill)
            return;

        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(1) && CanUse();
    }

    public void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();

            if (_playerController == null)
                return;
        }

        // The blocks below still run this frame but check for the cleared controller.
        if (_playerController.IsDie
                        || SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
            _playerController = null;
            PlayerPhotonView = null;
            enabled = false;
        }

        if (_overPowerEffect == null && _playerController != null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHero != null)
                _overPowerEffect = pickedHero.GetComponent<MainElements>().SpecialElementForSkill;
        }

        if (IsOverpowerActive && !_isOverpowerStarted && _playerController != null)
        {
            _isOverpowerStarted = true;

            // Where the ultimates set -1, this plays the controller's skill 2 animation.
            _playerController.Skill = 2;
            if (SkillPickerScript)
                SkillPickerScript.CoolDownForSkill(1, 10);
            _playerCharacteristics.Model.ManaCurrent -= StartManaCost + (_playerCharacteristics.Model.Skill02Level + 1) * 10;
            _lastUppedSpeedOfAttack = _playerCharacteristics.UppedSpeedOfAttack;
            _playerCharacteristics.UppedSpeedOfAttack += (float)OverpowerSpeedUp;
            _startedTime = Time.time;
            if (_playerController.PlayerAudio)
                _playerController.PlayerAudio.PlaySound("SSkill");
            _playerController.IsStunned = true;
            // Captured at the start so that damage dealt before the cast is not counted.
            _lastDamagedStamp = _playerController.DamagedStamp;
            _overPowerEffect.SetActive(true);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", true);
        }

        // (1 + 0.8) / 1.7 is about 1.06 seconds after the cast.
        if (_isOverpowerStarted && Time.time >= _startedTime + (1 + _animationMaxTime * 100 / 30) / 1.7
                && !_stoppedSkill)
        {
            if (_playerController.Skill == 2)
                _playerController.Skill = 0;
            _playerController.IsStunned = false;
            _stoppedSkill = true;
        }

        if (_isOverpowerStarted && Time.time >= _startedTime + OverpowerTime)
        {
            StopSkill();
            _playerCharacteristics.UppedSpeedOfAttack = _lastUppedSpeedOfAttack;
        }

        // Counts only while the boost is running. The equality check below ends it exactly at the
        // limit.
        if (IsOverpowerActive && _isOverpowerStarted && _playerController.DamagedStamp != _lastDamagedStamp)
        {
            _lastDamagedStamp = _playerController.DamagedStamp;
            _damagesMade++;
            // The attack limit grows with level: 3 at level 0, 5 at level 2.
            if (_damagesMade == OverpowerAttacks + _playerCharacteristics.Model.Skill02Level)
                StopSkill();
        }
    }

    private void StopSkill()
    {
        // Only a running skill has saved an attack speed to put back.
        if (_isOverpowerStarted)
            _playerCharacteristics.UppedSpeedOfAttack = _lastUppedSpeedOfAttack;
        _isOverpowerStarted = false;
        IsOverpowerActive = false;
        // Resetting the counter stops the next cast's limit from starting partway through.
        _damagesMade = 0;

        if (_overPowerEffect)
        {
            _overPowerEffect.SetActive(false);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", false);
        }

        _stoppedSkill = false;
        if(SkillPickerScript != null) SkillPickerScript.SkillsActive[1] = false;
    }

    public void StartOverpower(bool isAutoDisable)
    {
        // Auto-disable requests are ignored here, as in Enrage.
        if (isAutoDisable)
            return;

        IsOverpowerActive = true;
        if (SkillPickerScript != null) SkillPickerScript.SkillsActive[1] = IsOverpowerActive;
    }
}
