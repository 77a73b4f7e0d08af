/*
 * Loads a JSON file of key/value strings from StreamingAssets into a dictionary and answers
 * lookups by key. LoadLocalizedText must run before GetLocalizedValue, and GetIsReady reports when
 * it has. The first instance is kept as Instance. SetDescriptionLanguage separately picks between
 * two given strings by stored preference, then by system language.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance;
    private Dictionary<string, string> _localizedText;
    private bool _isReady = false;
    private string _missingTextString = "Localized text not found";

    private void Awake()
    {
        // The first instance wins; later copies destroy their whole GameObject.
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);
    }

    public void LoadLocalizedText(string fileName)
    {
        _localizedText = new Dictionary<string, string>();
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        string dataAsJson = string.Empty;

        // On Android the StreamingAssets path is read through WWW, and the loop blocks until the
        // download completes.
        if (Application.platform == RuntimePlatform.Android)
        {
            WWW reader = new WWW(filePath);

            while (!reader.isDone)
            {
            }

            dataAsJson = reader.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(filePath);
        }

        LocalizationData loadedLData = JsonUtility.FromJson<LocalizationData>(dataAsJson);

        // Dictionary.Add throws on a duplicate key, which ends the load before _isReady is set.
        for (int i = 0; i < loadedLData.items.Length; i++)
            _localizedText.Add(loadedLData.items[i].key, loadedLData.items[i].value);

        Debug.Log("Data loaded, dictionary contains: " + _localizedText.Count + " entries");
        _isReady = true;
    }

    public string GetLocalizedValue(string key)
    {
        // A missing key gives the placeholder text; before any load _localizedText is null and the
        // lookup throws.
        var result = _missingTextString;

        if (_localizedText.ContainsKey(key))
            result = _localizedText[key];

        return result;
    }

    /// <summary>
    /// A stored "RUS" or "ENG" choice wins. Otherwise the default "UND" falls through, Russian,
    /// Ukrainian and Belarusian systems get the Russian text, and the rest get English.
    /// </summary>
    public static string SetDescriptionLanguage(string engText, string rusText)
    {
        if (PlayerPrefs.GetString("SELECTED_LANGUAGE", "UND") == "RUS")
        {
            return rusText;
        }
        if (PlayerPrefs.GetString("SELECTED_LANGUAGE", "UND") == "ENG")
        {
            return engText;
        }
        if (Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian || Application.systemLanguage == SystemLanguage.Belarusian)
        {
            return rusText;
        }
        return engText;
    }

    public bool GetIsReady()
    {
        return _isReady;
    }
}
