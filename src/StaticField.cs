/*
 * Passive skill that hooks into the three active skills. On the owner's client, once Skill03Level
 * is 0 or more, it sets each skill's unset StaticFieldAction to StaticFieldAttack.
 * StaticFieldAttack bumps the local player's per-view SpecialAttackUseStamp custom property.
 * SetDefs looks up the controller and characteristics lazily. StopSkill clears them while
 * reconnecting, so the lookup repeats on the next step.
 */
using UnityEngine;


public class StaticField : MonoBehaviour
{
    public ArcLightning FSkill;
    public LightningBolt SSkill;
    public ThundergodsWrath USkill;
    public bool BotSkill;
    public SkillPicker SkillPickerScript;
    public UnityEngine.UI.Button SkillButton;

	// Use this for initialization
	void OnEnable () {
        if (!BotSkill)
            SkillButton.enabled = false;
	}

    Controller _playerController;
    PlayerCharacteristics _playerCharacteristics;


    /// <summary>
    /// Bots take components from their parents; otherwise it uses Picker's main player and leaves
    /// the fields null until that player exists.
    /// </summary>
    void SetDefs()
    {
        if(BotSkill)
        {
			_playerController = GetComponentInParent<Controller>();
			_playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            return;
        }

        if (Picker.MainPlayer == null)
            return;

        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
       
    }

    private int _lastSkillLevel = -1;

    void Update()
    {
        if (_playerCharacteristics == null)
            return;


        if (!BotSkill)
        {
            // The button is enabled only while the level is -1, and interactable only once it is 0
            // or more.
            SkillButton.enabled = _playerCharacteristics.Model.Skill03Level == -1;
            SkillButton.interactable = !(_playerCharacteristics.Model.Skill03Level == -1);
        }


        if (_playerCharacteristics.Model.Skill03Level == _lastSkillLevel)
            return;

        _lastSkillLevel = _playerCharacteristics.Model.Skill03Level;

    }

	void FixedUpdate () {

        if(_playerController == null)
        {
            SetDefs();

            if (_playerController == null)
                return;
        }
           


        if (!_playerController.PhotonViewObject.isMine)
            return;


        if (_playerCharacteristics.Model.Skill03Level >= 0)
        {
            // Only unset slots are filled, so an action assigned elsewhere is kept.
            if (FSkill.StaticFieldAction == null)
                FSkill.StaticFieldAction = StaticFieldAttack;
            if (SSkill.StaticFieldAction == null)
                SSkill.StaticFieldAction = StaticFieldAttack;
            if (USkill.StaticFieldAction == null)
                USkill.StaticFieldAction = StaticFieldAttack;
        }


        if (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            StopSkill();
            return;
        }

	}

    void StaticFieldAttack()
    {


        if (_playerCharacteristics.Model.Skill03Level >= 0)
        {
            // The default of -1 means there is no stamp yet; the first use writes 1 and later uses
            // add 1, so 1 becomes 2 and so on.
            var useStamp = Assets.Scripts.General.Helpers.PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "SpecialAttackUseStamp", -1, _playerController.PhotonViewObject.viewID);

            if (useStamp != -1)
            {
                Assets.Scripts.General.Helpers.PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "SpecialAttackUseStamp", useStamp + 1, _playerController.PhotonViewObject.viewID);
            }
            else
            {
                Assets.Scripts.General.Helpers.PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "SpecialAttackUseStamp", 1, _playerController.PhotonViewObject.viewID);
            }

        }

    }

    void StopSkill()
    {
		// With the references cleared, FixedUpdate calls SetDefs again on the next step.
		_playerCharacteristics = null;
		_playerController = null;
    }

}
