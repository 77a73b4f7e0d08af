/*
 * Ultimate skill controller. StartThunder toggles IsThunderActive. Once its player is resolved,
 * FixedUpdate casts on the next step: it calls StaticFieldAction, spends mana, starts a cooldown
 * of 90 and stuns the caster for the length of the Skill02 clip. The skill object is shown after
 * 35% of that time. StopSkill releases the caster at the end of that time, or when the caster
 * dies.
 */
using System.Linq;
using Assets.Scripts.General.Helpers;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ThundergodsWrath : MonoBehaviour
{
    public bool BotSkill;
    /// <summary>
    /// Filled in by StaticField once its skill is learned; invoked once at the start of each cast.
    /// </summary>
    public System.Action StaticFieldAction;

    public SkillPicker SkillPickerScript;
    public UnityEngine.UI.Button SkillButton;
	public bool IsThunderActive;

    public PhotonView PlayerPhotonView;
    Controller _playerController;
    PlayerCharacteristics _playerCharacteristics;
    private bool _isThunderStarted;
    private GameObject _thunderObject;

    private float _startAnimationTime;
    private float _timeForEndingAnimation;

    void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
            PlayerPhotonView = _playerController.PhotonViewObject;
            return;
        }

        if (Picker.MainPlayer == null)
            return;

        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;

        // For the main player the view comes from the controller's parents; bots use the
        // controller's own PhotonViewObject field.
        PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
    }

    public void Update()
    {
        if (_playerCharacteristics == null || BotSkill)
            return;

		SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(3) && CanUse();
    }

    public bool CanUse()
    {
        if (_playerCharacteristics == null)
            return false;

        // A level of -1 blocks use; otherwise mana must cover 225 plus 100 per level, so at level
        // 1 with 300 mana the 325 cost fails.
        if (_playerCharacteristics.Model.UltimateLevel == -1)
            return false;

        return _playerCharacteristics.Model.ManaCurrent - (225 + (_playerCharacteristics.Model.UltimateLevel) * 100) >= 0;
    }

    public void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();

            if (_playerController == null)
                return;
        }

		// A cast under way is stopped first; clearing the references makes SetDefs run again if
		// the component is re-enabled.
		if (_playerController.IsDie)
		{
			StopSkill();
			this.enabled = false;
			PlayerPhotonView = null;
			_playerController = null;
			return;
		}


        if (_thunderObject == null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHero != null)
                _thunderObject = pickedHero.GetComponent<MainElements>().SpecialElementForSkill3;
        }

        // While a cast runs, a request for skill 2 on the controller is cancelled.
        if (_isThunderStarted && _playerController != null && _playerController.Skill == 2)
        {
            _playerController.Skill = 0;
        }

        if (IsThunderActive && _isThunderStarted == false && _playerController != null)
        {
            
            if (StaticFieldAction != null)
                StaticFieldAction();

            _isThunderStarted = true;
            // Same cost as in CanUse: 225 at level 0 and 425 at level 2.
            _playerCharacteristics.Model.ManaCurrent -= 225 + (_playerCharacteristics.Model.UltimateLevel) * 100;

            int skillCool = 90;

            if (SkillPickerScript)
			    SkillPickerScript.CoolDownForSkill(3, skillCool);

            // Skill -1 and the stun hold the caster until StopSkill resets them.
            _playerController.Skill = -1;
            _playerController.IsStunned = true;

            _startAnimationTime = Time.time;

            // First throws if the animator has no clip named Skill02.
            var clip = _playerController.GetComponent<AnimatorClass>().PlayerAnimator.runtimeAnimatorController.animationClips
                .First(x => x.name == "Skill02");

            // The duration is scaled by animator speed: a 2 s clip at speed 1.25 lasts 1.6 s, and
            // the skill object appears after 0.56 s.
            _timeForEndingAnimation = (clip.length / _playerController.AnimatorSpeed);
        }

        if (_isThunderStarted)
        {
            if (Time.time > _startAnimationTime + _timeForEndingAnimation * 0.35)
            {
                if (_thunderObject != null)
                {
                    // The activeSelf check sends the buffered ChangeWearing RPC only when the
                    // object goes from hidden to shown.
                    if (!_thunderObject.activeSelf)
                    {
                        _thunderObject.SetActive(true);

                        PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill3", true);
                    }
                }
            }

            if (Time.time >= _startAnimationTime + _timeForEndingAnimation)
            {
                StopSkill();
            }
        }
    }

    void StopSkill()
    {
        _isThunderStarted = false;
        IsThunderActive = false;

	    if (SkillPickerScript)
		    SkillPickerScript.SkillsActive[3] = false;

		// Needs _playerController to be set, so the death branch calls this before clearing it.
		_playerController.Skill = 0;
		_playerController.IsStunned = false;
    }

    public void StartThunder(bool isAutoDisable)
    {
	    // A second call before the cast starts cancels the request.
	    this.IsThunderActive = !IsThunderActive;
		if (SkillPickerScript)
			SkillPickerScript.SkillsActive[3] = IsThunderActive;
	}

}
