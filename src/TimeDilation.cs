/*
 * Runs a short area skill for the local player. A toggle arms it, and the next physics tick spends
 * mana, starts a cooldown, stuns the caster, shows an effect and sends a slow-attack debuff to
 * enemy controllers within range. About one second later StopSkill undoes the stun, the effect and
 * the active flag. SkillsActive slot 1 mirrors that flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeDilation : MonoBehaviour
{
    public LayerMask TargetMask;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;

    public int StartManaCost = 75;
    public float TimeDilationRange = 725f;

    public double RechargeDuration;
    public double TimeDilationSlowAttacking;
    public bool IsTimeDilationActive;

    public PhotonView PlayerPhotonView;


    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;

    private bool _isTimeDilationStarted;

    private GameObject _timeDilationObject;

    private float _startedTime;

    private void SetDefs()
    {
        if (Picker.MainPlayer == null)
            return;
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;

        PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
    }

    public bool CanUse()
    {
        if (_playerCharacteristics == null)
        {
            return false;
        }
        // Usable only when paying StartManaCost leaves mana at zero or above and the level is not
        // -1; 75 mana at cost 75 passes, 74 fails.
        return !(_playerCharacteristics.Model.ManaCurrent - StartManaCost < 0) && _playerCharacteristics.Model.Skill02Level != -1;
    }

    public void Update()
    {
        if (_playerCharacteristics == null)
        {
            return;
        }
        // The double negation reduces to: interactable only when the slot 1 cooldown check returns
        // true and CanUse holds.
        SkillButton.interactable = !(!SkillPickerScript.GetCoolDownForSkill(1) || !CanUse());
    }

    public void FixedUpdate()
    {
        // While a reconnect is pending, references are looked up again on every tick, not only
        // when missing.
        if (_playerController == null || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            SetDefs();
            if (_playerController == null)
                return;
        }
        if (_playerController.IsDie)
        {
            StopSkill();
            _playerController = null;
            PlayerPhotonView = null;
            enabled = false;
        }

        if (_timeDilationObject == null)
        {
            var hero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (hero != null)
                _timeDilationObject = hero.GetComponent<MainElements>().SpecialElementForSkill2;
        }
        // _isTimeDilationStarted makes this block run once per activation, although
        // IsTimeDilationActive stays true until StopSkill.
        if (IsTimeDilationActive && !_isTimeDilationStarted && _playerController != null)
        {
            _isTimeDilationStarted = true;
            if (_playerController.Skill != -1)
            {
                _playerController.Skill = 2;
            }

            // Cooldown shrinks by 6 per level: level 0 gives 40, level 2 gives 28.
            int cooldown = 40 - _playerCharacteristics.Model.Skill02Level * 6;

            if (SkillPickerScript)
            {
                SkillPickerScript.CoolDownForSkill(1, cooldown);
            }

            TimeDilationSlowAttacking = 14;
            // At level 2 this is 10, so the debuff value sent below is 14 + 10/100 = 14.1.
            RechargeDuration = 6 + _playerCharacteristics.Model.Skill02Level * 2;

            _playerCharacteristics.Model.ManaCurrent -= StartManaCost;

            _timeDilationObject.SetActive(true);

            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", true);

            _playerController.IsStunned = true;

            _startedTime = Time.time;

            // Range is divided by 45 to get scene units: 725 / 45 is about 16.1.
            Collider[] colliders = Physics.OverlapSphere(_playerController.transform.position, TimeDilationRange / 45, TargetMask);
            foreach (Collider col in colliders)
            {
                // Colliders named TowerShower are skipped; others count only if a parent
                // Controller is on the other side and not dead.
                if (col.name != "TowerShower")
                {
                    var controller = col.GetComponentInParent<Controller>();
                    if (controller != null)
                    {
                        if (controller.Characteristics.IsSentinel != _playerCharacteristics.IsSentinel && !controller.IsDie)
                        {
                            controller.PhotonViewObject.RPC("SetDebuff", PhotonTargets.AllBuffered, "slowAttackCoolDown",
                                TimeDilationSlowAttacking + RechargeDuration / 100, _playerController.PhotonViewObject.viewID);
                        }
                    }
                }
            }
        }

        // The skill lasts one second of game time from its start tick.
        if (_isTimeDilationStarted && Time.time >= _startedTime + 1)
        {
            StopSkill();
        }
    }

    private void StopSkill()
    {
        if (_playerController.Skill == 2)
        {
            _playerController.Skill = 0;
        }

        IsTimeDilationActive = false;
        _isTimeDilationStarted = false;

        _timeDilationObject.SetActive(false);

        PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", false);

        _playerController.IsStunned = false;

        SkillPickerScript.SkillsActive[1] = false;
    }

    public void StartTimeDilation(bool isAutoDisable)
    {
        // Each call flips the armed state, and FixedUpdate acts on it at its next tick, so two
        // calls before then leave nothing armed.
        IsTimeDilationActive = !IsTimeDilationActive;
        SkillPickerScript.SkillsActive[1] = IsTimeDilationActive;
    }

}
