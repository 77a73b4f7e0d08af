/*
 * Loads the localization file for the current scene and waits until LocalizationManager reports it
 * is ready. The scene flag picks the file suffix, and the first flag that is set wins. The system
 * language picks Russian or English; a saved SELECTED_LANGUAGE of "RUS" or "ENG" then loads again
 * and overrides that choice. With no flag set, the suffix is empty.
 */
using UnityEngine;
using System.Collections;

public class StartupManager : MonoBehaviour {

    public bool IsLoginMenu;
    public bool IsMainMenu;
    public bool IsGame;

	// Use this for initialization
	IEnumerator Start () {
        string translationObject = string.Empty;
        if (IsLoginMenu)
        {
            translationObject = "LOGIN";
        }
        else if(IsMainMenu)
        {
            translationObject = "MENU";
        }
        else if(IsGame)
        {
            translationObject = "GAME";
        }
        // Russian, Ukrainian and Belarusian systems get the Russian file; any other language gets
        // English.
        if(Application.systemLanguage == SystemLanguage.Russian ||
            Application.systemLanguage == SystemLanguage.Ukrainian ||
            Application.systemLanguage == SystemLanguage.Belarusian)
        {
            LocalizationManager.Instance.LoadLocalizedText("RussianTranslation" + translationObject + ".json");
        }
        else
        {
            LocalizationManager.Instance.LoadLocalizedText("EnglishTranslation" + translationObject + ".json");
        }
        // The default "UND" matches neither branch, which leaves the system-based choice in place.
        if (PlayerPrefs.GetString("SELECTED_LANGUAGE", "UND") == "RUS")
        {
            LocalizationManager.Instance.LoadLocalizedText("RussianTranslation" + translationObject + ".json");
        }
        else if(PlayerPrefs.GetString("SELECTED_LANGUAGE", "UND") == "ENG")
        {
            LocalizationManager.Instance.LoadLocalizedText("EnglishTranslation" + translationObject + ".json");
        }
        // Start runs as a coroutine, yielding one frame at a time until the text is ready.
        while (!LocalizationManager.Instance.GetIsReady())
        {
            yield return null;
        }
    }
}
