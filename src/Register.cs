/*
 * Handles account registration and password recovery from the login screen, reading the entered
 * fields and status text from Login. Start fetches the public IP in the background. HandleReg asks
 * the server about this device and login, rejects reserved names, then registers with the IP and
 * version code. HandleRegRecovery sends a fresh credential hash for an existing login. SaveInfo is
 * shared with Login.
 */
using UnityEngine;

public class Register : MonoBehaviour
{
    public ConnectionCore connection;
    public Login loginModel;

    /// <summary>
    /// Empty until GetIP finishes, so a registration sent earlier carries an empty ip.
    /// </summary>
    public string IP;

    private System.Collections.IEnumerator coroutineReg;
    private System.Collections.IEnumerator coroutineIP;

    private bool _isEng;

    /// <summary>
    /// Compared case-insensitively in HandleReg, only after the server has answered "no_entry".
    /// </summary>
    private string[] reservedLogins = new string[]
    {
        "aaaa",
        "bbbb",
        "cccc",
        "1234",
        "4321",
        "admin",
        "dota2android",
        "dota2smart",
        "valve",
        "steam",
        "admin",
        "administrator",
        "Gabe Newell",
        "8888"
    };

    private void Start()
    {
        coroutineIP = GetIP();
        StartCoroutine(coroutineIP);
        _isEng = Application.systemLanguage != SystemLanguage.Russian;
    }

    public void StartRecovery()
    {
        loginModel.ConnectionMessage.SetActive(true);

        // Recovery needs the password too because it goes into the hash that is sent; logins must
        // have at least 4 characters.
        if (string.IsNullOrEmpty(loginModel.LoginField) || string.IsNullOrEmpty(loginModel.PasswordField))
        {
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("enter_prop_log_msg");
        }
        else if (loginModel.LoginField.Length < 4)
        {
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("log_must_msg");
        }
        else
        {
            coroutineReg = HandleRegRecovery();
            StartCoroutine(coroutineReg);
        }
    }

    public void StartRegister()
    {
        loginModel.ConnectionMessage.SetActive(true);

        if (string.IsNullOrEmpty(loginModel.LoginField) || string.IsNullOrEmpty(loginModel.PasswordField))
        {
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("enter_log_msg");
        }
        else if (loginModel.LoginField.Length < 4)
        {
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("log_must_msg");
        }
        else
        {
            coroutineReg = HandleReg();
            StartCoroutine(coroutineReg);
        }
    }

    public System.Collections.IEnumerator HandleReg()
    {
        loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("connecting_msg");
        // The first request checks the device id and login; only a "no_entry" reply continues to
        // registration.
        string testingIMEI_URL = connection.CheckIMEI +
                                    "?imei=" + Core.GetIMEI() + "&login=" + System.Uri.EscapeDataString(loginModel.LoginField);
        WWW loginReader = new WWW(testingIMEI_URL);
        yield return loginReader;

        if (loginReader.error != null)
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("error_msg") + loginReader.error;
        else
        {
            if (loginReader.text == "no_entry")
            {
                // Both sides are upper-cased, so "ADMIN" or "Admin" is rejected like "admin".
                foreach (var reservedLogin in reservedLogins)
                    if (loginModel.LoginField.ToString().ToUpper().Equals(reservedLogin.ToUpper()))
                    {
                        loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("err_login_exists");
                        yield break;
                    }
                // The registration carries the credential hash, an "Ax"-prefixed version code, the
                // login, the device id and the IP.
                var login_URL = connection.RegisterURL + "?hash=" + Core.CreateMD5Hash(loginModel.LoginField + ":" + loginModel.PasswordField) +
                                "&ver=Ax" + Core.VersionCode.ToString() +
                                    "&login=" + System.Uri.EscapeDataString(loginModel.LoginField) +
                                    "&imei=" + Core.GetIMEI() + "&ip=" + IP;
                loginReader = new WWW(login_URL);
                yield return loginReader;
                // The registration reply text is not examined; any reply without error counts as
                // success.
                if (loginReader.error != null)
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("error_msg") + loginReader.error;
                else
                {
                    if (loginModel.IsSaveInfo)
                    {
                        SaveInfo(loginModel.LoginField, loginModel.PasswordField);
                    }
                    else
                    {
                        SaveInfo("NULL", "NULL");
                    }
                    PlayerPrefs.SetString("LOGIN",loginModel.LoginField);
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("success_msg");
                    connection.SuccessLogin = true;

                }
            }
            else
            {
                // Replies other than these two leave the "connecting" text on screen.
                if (loginReader.text == "loginexists")
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("err_login_exists_msg");
                else
                    if (loginReader.text == "imeiexists")
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("registered_already_device_msg");
            }
        }
    }

    public System.Collections.IEnumerator GetIP()
    {
        // Keeps the text after the first ':' up to the next '<', with spaces removed. If no '<'
        // follows, Substring gets -1 and throws, ending the coroutine with IP unchanged.
        WWW myExtIPWWW = new WWW("http://checkip.dyndns.org");
        yield return myExtIPWWW;

        if (myExtIPWWW.error == null)
        {
            var text = myExtIPWWW.text;
            text = text.Substring(text.IndexOf(":") + 1);
            text = text.Substring(0, text.IndexOf("<"));
            text = text.Replace(" ", string.Empty);
            IP = text;
        }
    }

    /// <summary>
    /// Login passes "NULL" for both values to forget the credentials.
    /// </summary>
    public static void SaveInfo(string login, string pass)
    {
        PlayerPrefs.SetString("LOGIN", login);
        PlayerPrefs.SetString("PASS",pass);
    }

    public System.Collections.IEnumerator HandleRegRecovery()
    {
        loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("connecting_msg");
        // Sends the device id, the login and the hash of "login:password".
        string updatePass_URL = connection.SetUpdate+ "?imei=" + Core.GetIMEI() + "&login=" + System.Uri.EscapeDataString(loginModel.LoginField) + "&hash=" + Core.CreateMD5Hash(loginModel.LoginField + ":" + loginModel.PasswordField);
        WWW recoveryReader = new WWW(updatePass_URL);
        yield return recoveryReader;

        if (recoveryReader.error != null)
        {
            loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("error_msg") + recoveryReader.error;
        }
        else
        {
            if (recoveryReader.text == "success")
            {
                loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("new_pass_msg");
            }
            else
            {
                if (recoveryReader.text == "loginnotexists")
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("log_doesnt_exist_msg");
                else
                    if(recoveryReader.text == "imeinotexists")
                    loginModel.ConnectionMessageText.text = LocalizationManager.Instance.GetLocalizedValue("registered_device_msg");
            }
        }
    }
}
