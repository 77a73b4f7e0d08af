/*
 * Gives the local player a passive chance on hit to stun an enemy and deal bonus damage.
 * FixedUpdate finds the player through Picker and, once the skill level is 0 or more, hooks a
 * handler into GetAdditionalDynamicDamage that returns the extra damage for a hit on a given enemy
 * object. While a reconnect is pending, StopSkill drops both references so they are looked up
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimeLock : MonoBehaviour
{
    public SkillPicker SkillPickerScript;
    public Button SkillButton;

    public int Damage = 50;
    public int Chance = 10;

    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;

    private void Start()
    {
        SkillButton.enabled = false;
    }

    private void SetDefs()
    {
        if (Picker.MainPlayer == null)
            return;
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
    }

    private void Update()
    {
        if (_playerCharacteristics == null)
        {
            return;
        }
        // The button is enabled while the skill is unlearned (level -1) but interactable only once
        // it is learned.
        SkillButton.enabled = _playerCharacteristics.Model.Skill03Level == -1;
        SkillButton.interactable = !(_playerCharacteristics.Model.Skill03Level == -1);
    }

    private void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();
            if (_playerController == null)
                return;
        }
        if (SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
            return;
        }

        if (_playerCharacteristics.Model.Skill03Level >= 0)
        {
            // The handler is added only while the delegate is empty, so it is hooked once rather
            // than on every tick.
            if (_playerCharacteristics.GetAdditionalDynamicDamage == null)
            {
                _playerCharacteristics.GetAdditionalDynamicDamage += (GameObject enemy) =>
                {
                    PlayerCharacteristics enemyCharacteristics = enemy.GetComponentInParent<PlayerCharacteristics>();
                    if (enemyCharacteristics == null || enemyCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel)
                    {
                        return 0;
                    }

                    // The int overload of Random.Range returns 0 to 99; with Chance 10 and level 2
                    // the limit is 20, so 21 of 100 rolls succeed.
                    double roll = UnityEngine.Random.Range(0, 100);
                    if (roll <= Chance + _playerCharacteristics.Model.Skill03Level * 5)
                    {
                        var controller = enemyCharacteristics.GetComponent<Controller>();
                        var id = _playerController.PhotonViewObject.viewID;
                        // Bots and non-creeps get a stun value of 1.0, other creeps 2.0.
                        if (enemyCharacteristics.IsBot || !enemyCharacteristics.IsCreep)
                        {
                            controller.PhotonViewObject.RPC("SetDebuff", PhotonTargets.AllBuffered, "stun", 1.0, id);
                        } else {
                            controller.PhotonViewObject.RPC("SetDebuff", PhotonTargets.AllBuffered, "stun", 2.0, id);
                        }
                        // Bonus grows by 25 per level: 50 at level 0, 100 at level 2.
                        return Damage + _playerCharacteristics.Model.Skill03Level * 25;
                    }
                    return 0;
                };
            }
        }

        if (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
        }
    }

    private void StopSkill()
    {
        _playerCharacteristics = null;
        _playerController = null;
    }
}
