/*
 * Shows the winning side after a match and reports the local player's result to a server once. Win
 * picks the side sprite, starts a single SetWins request and sets IsWin, and Update then fades the
 * sprite in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Winning: MonoBehaviour {
  public ConnectionCore ConnectionCoreScript;
  public Sprite Sentinel;
  public Sprite Dire;
  public Image WinSideText;
  public bool IsWin;
  IEnumerator _coroutineWins;
  bool _startedSettingWin;
  void Start () {

  }
  void Update () {
    if (IsWin) {
      if (WinSideText.color.a < 1f) {
        // Alpha rises by one per second, so a fully transparent image becomes opaque after about a
        // second.
        WinSideText.color = new Color (WinSideText.color.r, WinSideText.color.g, WinSideText.color.b,
          WinSideText.color.a + 1f * Time.deltaTime);
      }
    }
  }
  public IEnumerator SetWins (bool isWin) {
    string setWins_URL = ConnectionCoreScript.SetWins +
      "?login=" + System.Uri.EscapeDataString (PlayerPrefs.GetString ("LOGIN", "NULL")) +
      "&win=" + (isWin ? "1" : "0");
    WWW winsReader = new WWW (setWins_URL);
    yield return winsReader;
  }
  public void Win (bool isSentinelLost) {
    if (!_startedSettingWin) {
      // The player wins when Sentinel lost and Picker.TeamIndex is 1, or when Sentinel did not
      // lose and it has any other value.
      _coroutineWins = SetWins (isSentinelLost == (Picker.TeamIndex == 1));
      StartCoroutine (_coroutineWins);
    }
    _startedSettingWin = true;
    if (isSentinelLost) {
      WinSideText.sprite = Dire;
    } else {
      WinSideText.sprite = Sentinel;
    }
    IsWin = true;
  }
}
