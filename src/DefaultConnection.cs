/*
 * Reads a saved login and password from PlayerPrefs on start and, when both keys exist, copies
 * them into the Login component and starts logging in automatically.
 */
using UnityEngine;

public class DefaultConnection : MonoBehaviour
{
    public Login loginModel;

    void Start()
    {
        string login = PlayerPrefs.GetString("LOGIN", "NULL");
        string password = PlayerPrefs.GetString("PASS", "NULL");

        if (!login.Equals("NULL") && !password.Equals("NULL"))
        {
            loginModel.LoginField = login;
            loginModel.PasswordField = password;

            loginModel.StartLogin();
        }
    }

    void Update()
    {
    }
}
