/*
 * Runs a toggled aura skill. StartRot flips IsRotActive, and FixedUpdate switches the hero's skill
 * object on or off to match, showing or hiding it for all clients through the ChangeWearing RPC.
 * On activation it computes damage and slow from Skill02Level and hands itself to the object's
 * RotCatcher, which applies the effects. Deactivation or death makes RotCatcher lift the slow from
 * every caught enemy.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rot : MonoBehaviour
{
    public SkillPicker SkillPickerScript;
    public Button SkillButton;

    public double RotDamage;
    public double RotSlowMoving;
    public double RotRange = 250;
    public bool IsRotActive;
    public PhotonView PlayerPhotonView;

    private Controller _playerController;
    private PlayerCharacteristics _playerCharacteristics;
    private bool _isRotStarted;
    private GameObject _rotObject;

    // Получение основных зависимостей
    private void SetDefs()
    {
        if (Picker.MainPlayer == null)
        {
            return;
        }

        _playerController = Picker.MainController;
        _playerCharacteristics = Picker.MainCharacteristics;
        // The view is found on the controller's parents, unlike EarthShock, which reads the
        // controller's PhotonViewObject.
        PlayerPhotonView = _playerController.GetComponentInParent<PhotonView>();
    }

    public void Update()
    {
        if (_playerCharacteristics == null)
        {
            return;
        }

        // Learning the skill is the only requirement: this skill has no cooldown or mana check.
        SkillButton.interactable = _playerCharacteristics.Model.Skill02Level != -1;
    }

    public void FixedUpdate()
    {
        // Если нет игрока, то получаем основные зависимости
        if (_playerController == null || SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
        {
            SetDefs();

            // Если всё ещё нет игрока, то выходим
            if (_playerController == null)
            {
                return;
            }
        }


        // Если Pudge умер, то деактивируем основной объект магии и скрипт
        if (_playerController.IsDie)
        {
            if (_rotObject != null)
            {
                _rotObject.SetActive(false);
                PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", false);
                _rotObject.GetComponent<RotCatcher>().RemoveDebuffFromEnemy(true);
            }

            IsRotActive = false;
            _isRotStarted = false;
            enabled = false;
            PlayerPhotonView = null;
            _playerController = null;
            return;
        }

        // Если объекта магии нет, то получаем его
        if (_rotObject == null)
        {
            var pickedHero = _playerController.GetComponent<GeneralPlayerSettings>().PickedHero; 
            
            if (pickedHero != null)
            {
                _rotObject = pickedHero.GetComponent<MainElements>().SpecialElementForSkill2;
            }
        }

        // The start step below sets Skill to 2 after this check runs. The marker is therefore
        // cleared on the following tick and lasts a single FixedUpdate step.
        if (_isRotStarted)
        {
            if (_playerController != null && _playerController.Skill == 2)
            {
                _playerController.Skill = 0;
            }
        }

        // Если скилл активен и он ещё не был запущен ранее
        if (IsRotActive && !_isRotStarted && _playerController != null)
        {
            _isRotStarted = true;

            // Если Pudge использует скилл "Rot", то ставится отметка
            if (_playerController.Skill != -1)
            {
                _playerController.Skill = 2;
            }

            // Example: with Skill02Level 0, each RotCatcher tick deals 6 damage and the slow is 1
            // * 5 + 12 = 17. At level 3 these are 24 and 32.
            RotDamage = (_playerController.Characteristics.Model.Skill02Level + 1) * 6;
            RotSlowMoving = ((_playerController.Characteristics.Model.Skill02Level + 1) * 5 + 12);

            _playerController.PlayerAudio.PlaySound("SSkill");

            // RotCatcher reads the damage, slow and player view through this reference, so it is
            // assigned before the object is activated.
            _rotObject.GetComponent<RotCatcher>().RotScript = this;
            _rotObject.SetActive(true);

            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", true);
        }
        // Если кнопка отпущена, и скрипт был выполнен ранее, то выполняем деактивацию скилла
        else if (!IsRotActive && _isRotStarted)
        {
            _isRotStarted = false;
            _rotObject.GetComponent<RotCatcher>().RemoveDebuffFromEnemy(true);
            _rotObject.SetActive(false);
            PlayerPhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill2", false);
        }
    }

    // Вызов скилла из интерфейса
    public void StartRot(bool isAutoDisable)
    {
        // Если метод был вызван автоматически, то возвращаемся
        if (isAutoDisable)
        {
            return;
        }
        
        IsRotActive = !IsRotActive;
        SkillPickerScript.SkillsActive[1] = IsRotActive;
    }
}
