/*
 * Handles scene changes after login: into an offline match on "mainMap", back to "menuScene", or
 * out of the app. SuccessLogin acts as a one-shot permission for the moves that need a login. The
 * URL fields are public and serialized, so values set on the component override these defaults.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConnectionCore : MonoBehaviour
{
    public string LoginURL = "https://sydario.example/login.php",
        RegisterURL = "https://sydario.example/register.php",
        CheckIMEI = "https://sydario.example/check_imei.php",
        SetUpdate = "https://sydario.example/updatePass.php",
        UpdateVer = "https://sydario.example/updateVer.php",
        UpdateCounter = "https://sydario.example/setTodaysCounter.php",
        PurchaseItem = "https://sydario.example/purchaseItem.php",
        GetPlayerInfo = "https://sydario.example/getPlayerInfo.php",
        SetNickname = "https://sydario.example/setNickname.php",
        SetWins = "https://sydario.example/setWins.php",
        SetCoins = "https://sydario.example/setCoins.php";


    public bool SuccessLogin;
    public Canvas SelectHeroCanvas;
    public GameObject LoadScreen;

    public void EnterRoom()
    {
        if (SuccessLogin)
        {
            // The flag is cleared before moving on, so a second call does nothing until the flag
            // is set again.
            SuccessLogin = false;
            PhotonNetwork.offlineMode = true;
            PlayerPrefs.SetInt("Offline", 1);
            // Offline mode makes this join create a local room instead of contacting a server.
            PhotonNetwork.JoinRandomRoom();
            PhotonNetwork.LoadLevel("mainMap");
        }
    }

    public void EnterMenu()
    {
        SuccessLogin = false;
        SceneManager.LoadScene("menuScene");

        // LoadScene takes effect after the current frame, so this disconnect runs before the scene
        // actually changes.
        PhotonNetwork.Disconnect();
    }

    public void EnterMenuFromLogin()
    {
        if (SuccessLogin)
        {
            LoadScreen.SetActive(true);
            SuccessLogin = false;
            SceneManager.LoadScene("menuScene");
        }
    }

    public void Quit()
    {
        PhotonNetwork.Disconnect();
        Application.Quit();
    }
}
