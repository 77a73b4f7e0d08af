/*
 * Runs the login screen. It mirrors the stored login and password strings into the input fields
 * and starts at most one login request per 3 s. HandleLogin sends a hash of the credentials; on a
 * "success" reply it may report a newer version code, saves or clears the stored credentials and
 * sets Connection.SuccessLogin. Register uses this object's fields and message text for its own
 * requests.
 */
using UnityEngine;
using UnityEngine.UI;

public class Login : MonoBehaviour
{
    public Toggle RememberMe;
    public ConnectionCore Connection;

    public GameObject ConnectionMessage;
    public Text ConnectionMessageText;

    public InputField LoginFieldText;
    public InputField PassFieldText;

    public string LoginField;
    public string PasswordField;

    /// <summary>
    /// Time of the last StartLogin; 0 means idle. Update resets it after 3 s, so clicks within that
    /// window are ignored.
    /// </summary>
    private double _stopTime;

    private System.Collections.IEnumerator _coroutineLogin;

    public void StartLogin()
    {
        if (_stopTime == 0)
        {
            _stopTime = Time.time;
            ConnectionMessage.SetActive(true);
            _coroutineLogin = HandleLogin();
            StartCoroutine(_coroutineLogin);
        }
    }

    private bool _isEng;
    public bool IsSaveInfo = true;

    private void Start()
    {
        // Remember Me starts on only when both stored values differ from "NULL", the marker
        // SaveInfo writes when credentials are not kept.
        IsSaveInfo = PlayerPrefs.GetString("LOGIN", "NULL") != "NULL" && PlayerPrefs.GetString("PASS", "NULL") != "NULL";
        RememberMe.isOn = IsSaveInfo;
        _isEng = Application.systemLanguage != SystemLanguage.Russian;
    }


    private void Update()
    {
        // The password is copied only in frames where the login field also differed.
        if (LoginFieldText.text != LoginField)
        {
            LoginFieldText.text = LoginField;
            if (PassFieldText.text != PasswordField)
            {
                PassFieldText.text = PasswordField;
            }
        }
        if (_stopTime > 0 && Time.time >= _stopTime + 3.0)
        {
            _stopTime = 0;
        }
    }

    public void SetSaveInfo(bool isSaveInfo)
    {
        IsSaveInfo = isSaveInfo;   
    }

    public void SetLogin(string login)
    {
        LoginField = login;
    }

    public void SetPassword(string password)
    {
        PasswordField = password;
    }

    public System.Collections.IEnumerator HandleLogin()
    {
        try
        {
            // Any exception from the lookup, such as before localization has loaded, is swallowed
            // so the request still goes out.
            ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("connecting_msg");
        }
        catch
        {
        }

        // Sends the hash of "login:password" plus the escaped login.
        string login_URL = Connection.LoginURL + "?hash=" + Core.CreateMD5Hash(LoginField + ":" + PasswordField) +
                           "&login=" + System.Uri.EscapeDataString(LoginField);
        WWW loginReader = new WWW(login_URL);
        yield return loginReader;

        if (loginReader.error != null)
        {
            ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("error_msg") + loginReader.error;
        }
        else
        {
            // The reply must start with "success". Two characters after it are skipped, and the
            // rest must parse as an int, or int.Parse throws and ends the coroutine.
            if (loginReader.text.Length > 6 && loginReader.text.Substring(0, 7) == "success")
            {
                var accCode = int.Parse(loginReader.text.Substring(9));

                // When the client VersionCode is higher, the sum of both codes is sent with an
                // "Ax" prefix. Example: account 3 and client 5 send "Ax8". The reply is not read.
                if (Core.VersionCode > accCode)
                {
                    var newCode = accCode + Core.VersionCode;
                    var updateVer_URL = Connection.UpdateVer + "?login=" + System.Uri.EscapeDataString(LoginField) + "&ver=Ax" + newCode;
                    loginReader = new WWW(updateVer_URL);
                    yield return loginReader;
                }
                else
                {
                    Debug.Log("Version exists");
                }
                if (IsSaveInfo)
                {
                    Register.SaveInfo(LoginField, PasswordField);
                }
                else
                {
                    Register.SaveInfo("NULL", "NULL");
                }
                // LOGIN is always stored, overwriting the "NULL" just written, while PASS stays
                // "NULL".
                PlayerPrefs.SetString("LOGIN", LoginField);
                ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("success_msg");
                Connection.SuccessLogin = true;
            }
            else
            {
                ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("failed_msg");
                Connection.SuccessLogin = false;
            }
        }
     
    }
}
