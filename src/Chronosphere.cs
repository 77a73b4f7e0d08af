/*
 * Runs the caster's ultimate on skill slot 3. A button press toggles IsChronosphereActive, and
 * FixedUpdate then charges mana, starts the cooldown and stuns the caster. After 0.3 seconds it
 * turns on the hero's special object and broadcasts a duration for it, and it frees the caster at
 * one second. Death ends the skill and disables the component.
 */
using UnityEngine;
using UnityEngine.UI;

public class Chronosphere : MonoBehaviour
{
    public int StartManaCost = 150;

    public SkillPicker SkillPickerScript;

    public Button SkillButton;



    public bool IsChronosphereActive;

    public PhotonView PlayerPhotonView;


    private Controller _playerController;

    private PlayerCharacteristics _playerCharacteristics;

    private bool _isChronosphereStarted;

    private GameObject _chronosphereObject;

    private float _startedTime;

    private void SetDefs()
    {
        if (Picker.MainPlayer == null)
            return;
        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
    }

    /// <summary>
    /// Needs a learned ultimate (level not -1) and mana of at least 150 + 75 per level, e.g. 300 at
    /// level 2, which is the same sum FixedUpdate later subtracts.
    /// </summary>
    public bool CanUse()
    {
        if (_playerCharacteristics == null)
            return false;

        return _playerCharacteristics.Model.UltimateLevel != -1
                && !(_playerCharacteristics.Model.ManaCurrent - (StartManaCost + _playerCharacteristics.Model.UltimateLevel * 75) < 0);
    }

    public void Update()
    {
        if (_playerCharacteristics == null)
            return;

        SkillButton.interactable = SkillPickerScript.GetCoolDownForSkill(3) && CanUse();
    }

    public void FixedUpdate()
    {
        // Reading again during reconnect swaps out references that may still point at the earlier
        // player object.
        if (_playerController == null
            || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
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
            return;
        }

        // This is looked up lazily because the picked hero may not exist yet on early frames.
        if (_chronosphereObject == null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero;
            if (pickedHero != null)
                _chronosphereObject = pickedHero.GetComponent<MainElements>().SpecialElementForSkill3;
        }

        if (IsChronosphereActive && !_isChronosphereStarted && _playerController != null)
        {
            _isChronosphereStarted = true;

            _playerController.Skill = -1;//Отменяется дефолтная анимация скилла

            // Level 0 gives 140, level 2 gives 120.
            var cooldown = 140 - _playerCharacteristics.Model.UltimateLevel * 10;

            if (SkillPickerScript)
                SkillPickerScript.CoolDownForSkill(3, cooldown);


            _playerCharacteristics.Model.ManaCurrent -= StartManaCost + _playerCharacteristics.Model.UltimateLevel * 75;

            _playerController.PlayerAudio.PlaySound("UltSkill");
            _playerController.IsStunned = true;
            _startedTime = Time.time;
        }

        // The activeSelf check keeps the two buffered RPCs from being sent again on later frames
        // of the same cast. The synced value is the effect duration, 4 + 0.5 per level, e.g. 5 at
        // level 2.
        if (_isChronosphereStarted && Time.time >= _startedTime + 0.3
            && !_chronosphereObject.activeSelf)
        {
            _chronosphereObject.SetActive(true);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill3", true);
            PlayerPhotonView.RPC("SyncOneTimeData", PhotonTargets.AllBuffered, 4 + _playerCharacteristics.Model.UltimateLevel * 0.5f, null);
        }

        if (_isChronosphereStarted && Time.time >= _startedTime + 1)
            StopSkill();
    }

    /// <summary>
    /// Clears both flags so the next toggle can cast again, and unstuns the caster.
    /// </summary>
    private void StopSkill()
    {
        _playerController.Skill = 0;
        IsChronosphereActive = false;
        _isChronosphereStarted = false;
        _playerController.IsStunned = false;
        SkillPickerScript.SkillsActive[3] = false;
    }

    /// <summary>
    /// This toggles rather than sets, so a second call before FixedUpdate starts the cast cancels
    /// it. The argument is not read.
    /// </summary>
    public void StartChronosphere(bool isAutoDisable)
    {
        IsChronosphereActive = !IsChronosphereActive;
        SkillPickerScript.SkillsActive[3] = IsChronosphereActive;
    }
}
