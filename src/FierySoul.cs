/*
 * Keeps up to three stacks of a move and attack speed bonus for the local player or a bot; each
 * cast adds one through AddStack. AddStack records the base speeds on the first stack, and
 * CalculateAttribs applies only the change in bonus. On the owning client, Update recalculates
 * while the stacks are under ten seconds old and strips the bonus once they expire. FixedUpdate
 * resolves the player references lazily, and StopSkill drops them while a reconnect is pending.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FierySoul : MonoBehaviour
{
    public bool BotSkill;
    public SkillPicker SkillPickerScript;
    public Button SkillButton;
    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    private int _stacks;
    private float _lastStackTime;
    public int AdditionalSpeedOfMove = 5;
    public int AdditionalSpeedOfAttack = 40;
    private float _baseSpeedOfAttack;
    private double _baseSpeedOfMove;
    private float _speedOfAttackBonus;
    private double _speedOfMoveBonus;
    private int _lastLevel;

    private void Start()
    {
        if (SkillButton)
        {
            SkillButton.enabled = false;
        }

        _lastLevel = -1;
    }

    /// <summary>
    /// Bots read the components above this object. The human player uses Picker's main player and
    /// stays unresolved until that player exists.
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
        }
    }

    private void Update()
    {
        if (_playerCharacteristics == null)
        {
            return;
        }

        if (!_playerController.PhotonViewObject.isMine)
        {
            return;
        }

        if (_playerCharacteristics.Model.Skill03Level > -1 && _stacks > 0)
        {
            if (Time.time <= _lastStackTime + 10)
            {
                // A recalculation is needed when the skill level has changed, or when the speeds
                // no longer equal base plus applied bonus, as after another effect has altered
                // them.
                if (_lastLevel != _playerCharacteristics.Model.Skill03Level || !(_playerCharacteristics.Model.SpeedOfMove - _baseSpeedOfMove).Equals(_speedOfMoveBonus) ||
                    !(_playerCharacteristics.UppedSpeedOfAttack - _baseSpeedOfAttack).Equals(_speedOfAttackBonus))
                {
                    CalculateAttribs();
                }
            }
            else
            {
                // Ten seconds after the last stack, all applied bonus is removed; the stored bonus
                // values stay until the next first stack resets them.
                _stacks = 0;
                _playerCharacteristics.Model.SpeedOfMove -= _speedOfMoveBonus;
                _playerCharacteristics.UppedSpeedOfAttack -= Convert.ToInt32(_speedOfAttackBonus);
            }
        }

        if (SkillButton)
        {
            // While the skill is unlearned (level -1), the button is enabled but not interactable;
            // once the skill is learned, the component is disabled.
            SkillButton.enabled = _playerCharacteristics.Model.Skill03Level == -1;
            SkillButton.interactable = !(_playerCharacteristics.Model.Skill03Level == -1);
        }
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

        if (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
        }
    }

    public void AddStack()
    {
        if (_playerCharacteristics.Model.Skill03Level == -1)
        {
            return;
        }

        // At three stacks, further casts only refresh the ten-second timer.
        if (_stacks < 3)
        {
            if (_stacks == 0)
            {
                // Record the base values only on the first stack, so that later stacks do not
                // count earlier bonuses as part of the base; no bonus is applied yet.
                _baseSpeedOfAttack = _playerCharacteristics.UppedSpeedOfAttack;
                _baseSpeedOfMove = _playerCharacteristics.Model.SpeedOfMove;
                _speedOfAttackBonus = 0;
                _speedOfMoveBonus = 0;
            }

            _stacks++;
            CalculateAttribs();
        }

        _lastStackTime = Time.time;
    }

    private void CalculateAttribs()
    {
        _lastLevel = _playerCharacteristics.Model.Skill03Level;

        // Example with 2 stacks, level 1 and the defaults 40 and 5: the attack bonus is 2*40 +
        // 1*15*2 = 110; with a base move speed of 300, the move bonus is 300 * (2*5 + 1*2) / 100 =
        // 36.
        float speedOfAttackNew = _stacks * AdditionalSpeedOfAttack + _playerCharacteristics.Model.Skill03Level * 15 * _stacks;
        double speedOfMoveNew = _baseSpeedOfMove * (_stacks * AdditionalSpeedOfMove + _playerCharacteristics.Model.Skill03Level * _stacks) / 100;

        // The bonus for the current stacks replaces the one applied before: only the difference is
        // added, so the stacks do not compound and other changes to the speeds are kept.
        _playerCharacteristics.UppedSpeedOfAttack += speedOfAttackNew - _speedOfAttackBonus;
        _playerCharacteristics.Model.SpeedOfMove += speedOfMoveNew - _speedOfMoveBonus;
        _speedOfAttackBonus = speedOfAttackNew;
        _speedOfMoveBonus = speedOfMoveNew;
    }

    private void StopSkill()
    {
        // Clearing both references makes Update return early and makes FixedUpdate resolve them
        // again through SetDefs.
        _playerCharacteristics = null;
        _playerController = null;
    }
}
