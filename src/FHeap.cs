/*
 * A passive that turns dead opposing heroes or bots inside the hero's special trigger into a
 * strength bonus. The trigger's stay callback counts each such body once while it stays in the
 * list. The exit callback removes it, so a body that leaves and re-enters counts again.
 * UpdateBonus takes back the bonus applied before and applies Score times a level multiplier. It
 * runs on each new body and whenever Skill03Level changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FHeap : MonoBehaviour
{
  public SkillPicker SkillPickerScript;
  public Button SkillButton;

  private Controller _playerController;
  private PlayerCharacteristics _playerCharacteristics;
  private TriggerCallback _fHeapTrigger;
  private List<GameObject> _countedBodies = new List<GameObject>();
  private double Score;
  private double AcceptedScore;
  private int _lastLevel;

  void Start()
  {
    SkillButton.enabled = false;
    // Update compares against this, so a level of -1 at start does not trigger UpdateBonus.
    _lastLevel = -1;
  }

  private void SetDefs()
  {
    if (Picker.MainPlayer == null) return;
    _playerController = Picker.MainController;
    _playerCharacteristics = Picker.MainCharacteristics;
    var pickedHero = Picker.MainPlayer.GetComponent<GeneralPlayerSettings>().PickedHero;
    if (pickedHero != null)
    {
      _fHeapTrigger = pickedHero.GetComponent<MainElements>().SpecialElementForSkill.GetComponent<TriggerCallback>();
      // The callbacks are attached when SetDefs finds the picked hero, and again each time it
      // reloads the references.
      _fHeapTrigger.TriggerStayAction = TriggerStayAction;
      _fHeapTrigger.TriggerExitAction = TriggerExitAction;
    }
  }

  private void TriggerExitAction(Collider collider)
  {
    if (_countedBodies.Contains(collider.gameObject))
      _countedBodies.Remove(collider.gameObject);
  }

  private void TriggerStayAction(Collider collider)
  {
    if (_playerCharacteristics == null) return;
    var unitCharacteristics = collider.gameObject.GetComponent<PlayerCharacteristics>();
    if (unitCharacteristics != null && unitCharacteristics.IsSentinel != _playerCharacteristics.IsSentinel)
      if ((!unitCharacteristics.IsCreep || unitCharacteristics.IsBot) && collider.gameObject.GetComponent<Controller>().IsDie)
        if (!_countedBodies.Contains(collider.gameObject))
        {
          _countedBodies.Add(collider.gameObject);
          Score += 1;
          UpdateBonus();
        }
  }


  private void Update()
  {
    if (_playerCharacteristics == null) return;
    if (_lastLevel != _playerCharacteristics.Model.Skill03Level)
      UpdateBonus();
    // The Button component stays enabled only while the skill is unlearned, and it is interactable
    // only once learned.
    SkillButton.enabled = _playerCharacteristics.Model.Skill03Level == -1;
    SkillButton.interactable = !(_playerCharacteristics.Model.Skill03Level == -1);
  }

  private void UpdateBonus()
  {
    _lastLevel = _playerCharacteristics.Model.Skill03Level;
    // Subtracting the old amount first keeps the bonus from stacking. Example: Score 4 gives 8 at
    // level 2. At level 3 the 8 is removed and 10 is added.
    _playerCharacteristics.Model.StrengthBonuses -= AcceptedScore;
    // Other levels, such as -1, keep the previous AcceptedScore, so the net bonus is unchanged.
    switch (_lastLevel)
    {
      case 0:
        AcceptedScore = Score;
        break;
      case 1:
        AcceptedScore = Score*1.5;
        break;
      case 2:
        AcceptedScore = Score*2;
        break;
      case 3:
        AcceptedScore = Score*2.5;
        break;
    }
    _playerCharacteristics.Model.StrengthBonuses += AcceptedScore;
  }

  private void FixedUpdate()
  {
    if (_playerController == null)
    {
      SetDefs();
      if (_playerController == null) return;
    }
    if (SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting)
    {
      StopSkill();
    }
  }

  private void StopSkill()
  {
    // FixedUpdate sees the null controller and reloads everything through SetDefs.
    _playerCharacteristics = null;
    _playerController = null;
  }
}
