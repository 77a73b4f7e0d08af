/*
 * Applies and saves menu settings and switches between the main menu's panels. On first run Start
 * picks the language from the system language, and it loads the stored quality and sound values
 * into the controls. Update then polls the controls and writes any change back to PlayerPrefs.
 * Each Open method clears the other panels' flags and flips its own. Opening hides the other
 * panels and the main window, and closing brings the main window back, so pressing the same button
 * twice returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsOpen: MonoBehaviour {
  public AudioSource MainMenuMusic;
  public GameObject PrivateRoomWindow;
  public GameObject GameModeSettingsWindow;
  public GameObject StoreWindow;
  public GameObject SettingsWindow;
  public GameObject MainWindow;
  public GameObject PurchaseCoinsWindow;
  public Toggle SoundToggle;
  public Dropdown QualityPicker;
  public Dropdown LanguagePicker;
  bool _isSettingsOpened;
  bool _isPurchaseCoinsOpened;
  bool _isPrivateRoomOpened;
  bool _isGameModeSettingsOpened;
  bool _isStoreOpened;
  /// <summary>
  /// Starting at -1 makes the first Update apply and save the loaded picker values.
  /// </summary>
  int _lastQualityPickerValue = -1;
  int _lastLanguagePickerValue = -1;
  /// <summary>
  /// Starts true to match Start, which already plays music when sound is on. If sound is stored as
  /// off, the first Update calls Stop and saves 0.
  /// </summary>
  bool _lastSoundToggle = true;
  void Start () {
    // UND marks a language never chosen. Russian, Ukrainian and Belarusian systems default to RUS
    // and all others to ENG.
    if (PlayerPrefs.GetString ("SELECTED_LANGUAGE", "UND") == "UND") {
      if (Application.systemLanguage == SystemLanguage.Russian ||
        Application.systemLanguage == SystemLanguage.Ukrainian ||
        Application.systemLanguage == SystemLanguage.Belarusian) {
        PlayerPrefs.SetString ("SELECTED_LANGUAGE", "RUS");
      } else {
        PlayerPrefs.SetString ("SELECTED_LANGUAGE", "ENG");
      }
    }
    if (LanguagePicker) {
      // Picker index 0 is English and 1 is Russian, matching the mapping in Update.
      LanguagePicker.value = (PlayerPrefs.GetString ("SELECTED_LANGUAGE", "ENG") == "ENG") ? 0 : 1;
    }
    QualityPicker.value = PlayerPrefs.GetInt ("Quality", 1);
    SoundToggle.isOn = PlayerPrefs.GetInt ("PLAYRPLS", 1) == 1;
    if ((SoundToggle.isOn) && (MainMenuMusic != null)) {
      MainMenuMusic.Play ();
    }
  }
  void Update () {
    if (QualityPicker.value != _lastQualityPickerValue) {
      _lastQualityPickerValue = QualityPicker.value;
      // The picker index is mapped to a quality level, and the index, not the level, is saved. For
      // example, index 2 sets level 3 and stores 2 under Quality.
      switch (QualityPicker.value) {
        case 0:
          {
            QualitySettings.SetQualityLevel (0);
            break;
          }
        case 1:
          {
            QualitySettings.SetQualityLevel (2);
            break;
          }
        case 2:
          {
            QualitySettings.SetQualityLevel (3);
            break;
          }
        case 3:
          {
            QualitySettings.SetQualityLevel (5);
            break;
          }
      }
      PlayerPrefs.SetInt ("Quality", QualityPicker.value);
    }
    if ((LanguagePicker) && (LanguagePicker.value != _lastLanguagePickerValue)) {
      _lastLanguagePickerValue = LanguagePicker.value;
      // Values other than 0 and 1 leave the stored language unchanged.
      switch (LanguagePicker.value) {
        case 0:
          {
            PlayerPrefs.SetString ("SELECTED_LANGUAGE", "ENG");
            break;
          }
        case 1:
          {
            PlayerPrefs.SetString ("SELECTED_LANGUAGE", "RUS");
            break;
          }
      }
    }
    if (SoundToggle.isOn != _lastSoundToggle) {
      _lastSoundToggle = SoundToggle.isOn;
      if (MainMenuMusic != null) {
        if (SoundToggle.isOn) {
          MainMenuMusic.Play ();
        } else {
          MainMenuMusic.Stop ();
        }
      }
      PlayerPrefs.SetInt ("PLAYRPLS", _lastSoundToggle ? 1 : 0);
    }
  }
  public void OpenSettings () {
    _isStoreOpened = false;
    _isPurchaseCoinsOpened = false;
    _isGameModeSettingsOpened = false;
    _isPrivateRoomOpened = false;
    // The other flags are cleared first so that, after switching from another panel, a click here
    // opens settings instead of closing them.
    _isSettingsOpened = !_isSettingsOpened;
    if (_isSettingsOpened) {
      MainWindow.SetActive (false);
      // Optional panels are only touched when assigned. SettingsWindow and MainWindow are used
      // without a check and must be set.
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PrivateRoomWindow) {
        PrivateRoomWindow.SetActive (false);
      }
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PurchaseCoinsWindow) {
        PurchaseCoinsWindow.SetActive (false);
      }
      if (StoreWindow) {
        StoreWindow.SetActive (false);
      }
      SettingsWindow.SetActive (true);
    } else {
      SettingsWindow.SetActive (false);
      MainWindow.SetActive (true);
    }
  }
  public void OpenPurchaseCoinsWindow () {
    _isStoreOpened = false;
    _isSettingsOpened = false;
    _isGameModeSettingsOpened = false;
    _isPrivateRoomOpened = false;
    // For example, opening the store and then pressing this button shows the coin window. Pressing
    // it again hides that window and shows the main window.
    _isPurchaseCoinsOpened = !_isPurchaseCoinsOpened;
    if (_isPurchaseCoinsOpened) {
      SettingsWindow.SetActive (false);
      MainWindow.SetActive (false);
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PrivateRoomWindow) {
        PrivateRoomWindow.SetActive (false);
      }
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (StoreWindow) {
        StoreWindow.SetActive (false);
      }
      if (SettingsWindow) {
        SettingsWindow.SetActive (false);
      }
      PurchaseCoinsWindow.SetActive (true);
    } else {
      PurchaseCoinsWindow.SetActive (false);
      MainWindow.SetActive (true);
    }
  }
  public void OpenStoreWindow () {
    _isSettingsOpened = false;
    _isPurchaseCoinsOpened = false;
    _isGameModeSettingsOpened = false;
    _isPrivateRoomOpened = false;
    _isStoreOpened = !_isStoreOpened;
    if (_isStoreOpened) {
      SettingsWindow.SetActive (false);
      MainWindow.SetActive (false);
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PrivateRoomWindow) {
        PrivateRoomWindow.SetActive (false);
      }
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PurchaseCoinsWindow) {
        PurchaseCoinsWindow.SetActive (false);
      }
      if (SettingsWindow) {
        SettingsWindow.SetActive (false);
      }
      StoreWindow.SetActive (true);
    } else {
      StoreWindow.SetActive (false);
      MainWindow.SetActive (true);
    }
  }
  public void OpenGameSettingsWindow () {
    _isStoreOpened = false;
    _isSettingsOpened = false;
    _isPurchaseCoinsOpened = false;
    _isPrivateRoomOpened = false;
    _isGameModeSettingsOpened = !_isGameModeSettingsOpened;
    if (_isGameModeSettingsOpened) {
      SettingsWindow.SetActive (false);
      MainWindow.SetActive (false);
      // Deactivated here and activated again below, so this panel ends up shown.
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PrivateRoomWindow) {
        PrivateRoomWindow.SetActive (false);
      }
      if (PurchaseCoinsWindow) {
        PurchaseCoinsWindow.SetActive (false);
      }
      if (StoreWindow) {
        StoreWindow.SetActive (false);
      }
      if (SettingsWindow) {
        SettingsWindow.SetActive (false);
      }
      GameModeSettingsWindow.SetActive (true);
    } else {
      GameModeSettingsWindow.SetActive (false);
      MainWindow.SetActive (true);
    }
  }
  public void PrivateLobbyOpen () {
    _isStoreOpened = false;
    _isSettingsOpened = false;
    _isPurchaseCoinsOpened = false;
    _isGameModeSettingsOpened = false;
    // Uses the same toggle pattern as the other Open methods, ending with PrivateRoomWindow shown
    // or the main window restored.
    _isPrivateRoomOpened = !_isPrivateRoomOpened;
    if (_isPrivateRoomOpened) {
      SettingsWindow.SetActive (false);
      MainWindow.SetActive (false);
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (PurchaseCoinsWindow) {
        PurchaseCoinsWindow.SetActive (false);
      }
      if (GameModeSettingsWindow) {
        GameModeSettingsWindow.SetActive (false);
      }
      if (StoreWindow) {
        StoreWindow.SetActive (false);
      }
      if (SettingsWindow) {
        SettingsWindow.SetActive (false);
      }
      PrivateRoomWindow.SetActive (true);
    } else {
      PrivateRoomWindow.SetActive (false);
      MainWindow.SetActive (true);
    }
  }
}
