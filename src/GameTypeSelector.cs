/*
 * Remembers the game type the player picked by storing the active toggle's index under the
 * GameType preference. It restores that toggle on start and saves the index again whenever the
 * group's active toggle changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameTypeSelector: MonoBehaviour {
  public ToggleGroup GameTypeGroup;
  int _lastSelectedGameType;
  private List < Toggle > _gameTypesList = new List < Toggle > ();
  public enum GameTypes {
    PublicGame,
      PrivateGame,
      BotsGame,
  }
  void Start () {
    _lastSelectedGameType = PlayerPrefs.GetInt ("GameType", 0);
    // Indices follow the child order in the hierarchy, so a stored number points to the same
    // toggle only while that order stays the same.
    _gameTypesList = transform.GetComponentsInChildren < Toggle > ().ToList ();
    _gameTypesList[_lastSelectedGameType].isOn = true;
  }
  void Update () {
    var selectedGameType = _gameTypesList.IndexOf (GameTypeGroup.GetActive ());
    if (selectedGameType != _lastSelectedGameType) {
      _lastSelectedGameType = selectedGameType;
      PlayerPrefs.SetInt ("GameType", _lastSelectedGameType);
    }
  }
}
