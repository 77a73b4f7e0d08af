/*
 * Runs a single modal message box. ShowMessage fills the title and description, enables the
 * backing Image and panel, and stores an optional callback. OkMessage hides both and then runs
 * that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageNotify : MonoBehaviour
{

    public static MessageNotify Instance;

    public GameObject Message;

    public Text Title;
    public Text Description;

    /// <summary>
    /// Replaced by every ShowMessage and not cleared after running, so a second OkMessage without a
    /// new message runs it again.
    /// </summary>
    private Action _callBackActionAccept;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);
    }

    public void OkMessage()
    {
        GetComponent<Image>().enabled = false;
        Message.SetActive(false);

        if (_callBackActionAccept != null)
        {
            _callBackActionAccept();
        }
    }

    public void ShowMessage(string titleCode, string descriptionCode = "", Action acceptAction = null, string extraString = "", bool isForwardDescription = false)
    {
        GetComponent<Image>().enabled = true;

        Title.text = LocalizationManager.Instance.GetLocalizedValue(titleCode);
        // The raw text wins over extraString. Otherwise the localized description is used as a
        // format with {0} set to extraString (for example a price), or on its own.
        if (isForwardDescription)
        { 
            Description.text = descriptionCode;
        }
        else if (extraString != string.Empty)
        {
            Description.text = string.Format(LocalizationManager.Instance.GetLocalizedValue(descriptionCode), extraString);
        }
        else
        {
            Description.text = LocalizationManager.Instance.GetLocalizedValue(descriptionCode);        
        }
        _callBackActionAccept = acceptAction;
        Message.SetActive(true);
    }
}
