/*
 * Fills the attached Text with its key's localized string once the manager is ready, polling each
 * frame until then and never again afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;
    private bool _isTranslated;
    
    private void Update()
    {
        if (_isTranslated || !LocalizationManager.Instance.GetIsReady())
            return;

        var text = GetComponent<Text>();
        // Turns literal backslash-n sequences from the JSON into real line breaks.
        text.text = LocalizationManager.Instance.GetLocalizedValue(key).Replace("\\n", "\n");
        _isTranslated = true;
    }
}
